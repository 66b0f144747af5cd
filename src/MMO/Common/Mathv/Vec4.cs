namespace MMO.Common.Mathv
{
    // Four floats as the network carries them, such as a colour.
    public class Vec4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vec4()
        {
        }

        public Vec4(float fX, float fY, float fZ, float fW)
        {
            x = fX;
            y = fY;
            z = fZ;
            w = fW;
        }
    }
}
