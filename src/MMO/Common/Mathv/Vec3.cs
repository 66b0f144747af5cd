namespace MMO.Common.Mathv
{
    // A position or direction as the network carries it.
    public class Vec3
    {
        public float x;
        public float y;
        public float z;

        public Vec3()
        {
        }

        public Vec3(float fX, float fY, float fZ)
        {
            x = fX;
            y = fY;
            z = fZ;
        }
    }
}
