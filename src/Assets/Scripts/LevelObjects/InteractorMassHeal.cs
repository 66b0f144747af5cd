/*
 * Declares an internal class with no members in the interactors namespace.
 */
using MMO.Client.Unity;

namespace Assets.Scripts.LevelObjects.Interactors
{
    class InteractorMassHeal
    {
    }
}
