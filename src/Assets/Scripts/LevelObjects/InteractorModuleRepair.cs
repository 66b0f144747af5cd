/*
 * Declares an InteractorView subclass that holds a module WeaponView and its owner ItemView.
 */
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using Core.Weapon;
using MMO.Client.Unity.Behaviours;
using UnityEngine;

namespace LevelObjects
{
    public class InteractorModuleRepair : InteractorView
    {
        WeaponView m_module;
        ItemView m_owner;
    }
}
