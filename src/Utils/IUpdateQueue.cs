/*
 * Holders for the three item chains: each exposes a settable head and current item of the matching
 * chain kind.
 */
namespace Utils
{
    public interface IUpdateQueue
    {
        IUpdatable head { get; set; }
        IUpdatable current { get; set; }
    }

    public interface ILateUpdateQueue
    {
        ILateUpdatable head { get; set; }
        ILateUpdatable current { get; set; }
    }

    public interface IFixedUpdateQueue
    {
        IFixedUpdatable head { get; set; }
        IFixedUpdatable current { get; set; }
    }
}
