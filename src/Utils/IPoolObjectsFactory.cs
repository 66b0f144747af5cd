namespace Utils
{
    // Something that makes objects through object pools.
    public interface IPoolObjectsFactory
    {
        // Drops the pooled objects.
        void Cleanup();
    }
}
