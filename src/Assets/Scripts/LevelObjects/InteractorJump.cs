/*
 * Declares an InteractorView subclass with a module view, owner, start time and a starting
 * distance of 100.
 */
using MMO.Client.Unity;
using MMO.Client.Unity.Items;
using Core.Weapon;
using MMO.Client.Unity.Behaviours;
using UnityEngine;

namespace LevelObjects
{
    public class InteractorJump : InteractorView
    {
        WeaponView m_module;
        float m_startTime;
        ItemView m_owner;
        float m_startFar = 100;
    }
}
