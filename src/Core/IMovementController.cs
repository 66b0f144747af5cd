namespace Core
{
    // What moves an item view.
    public interface IMovementController
    {
        void SetParachuteMode(bool enable);
    }
}
