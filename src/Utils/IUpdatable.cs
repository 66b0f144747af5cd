/*
 * Three alike interfaces: each item holds next and prev links to items of its own kind, forming a
 * chain, plus one update method.
 */
namespace Utils
{
    public interface IUpdatable
    {
        IUpdatable next { get; set; }
        IUpdatable prev { get; set; }
        void DoUpdate();
    }

    public interface ILateUpdatable
    {
        ILateUpdatable next { get; set; }
        ILateUpdatable prev { get; set; }
        void DoLateUpdate();
    }

    public interface IFixedUpdatable
    {
        IFixedUpdatable next { get; set; }
        IFixedUpdatable prev { get; set; }
        void DoFixedUpdate();
    }
}
