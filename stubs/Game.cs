// Stand-in for the game's own classes: the members that are called.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Imitates game classes with only the called members: damage and placement ghosts become single
/// field updates, and dropped resources become console lines.
/// </summary>
public class HitData
{
    public DamageTypes m_damage;

    public struct DamageTypes
    {
        public float m_pierce;

        public void Modify(float multiplier) => m_pierce *= multiplier;
    }
}

public class Character : MonoBehaviour
{
    public float m_health = 100;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit) => m_health -= hit.m_damage.m_pierce;
}

public class Aoe : MonoBehaviour
{
    public HitData.DamageTypes m_damage;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnHit(Character character) => character?.Damage(new HitData { m_damage = m_damage });
}

public class Piece : MonoBehaviour
{
    public Requirement[] m_resources;
    public bool m_groundOnly, m_notOnTiltingSurface, m_notOnWood;

    public class Requirement
    {
        public string m_resItem;
        public int m_amount;
        public bool m_recover;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropResources()
    {
        foreach (var req in m_resources)
            if (req.m_recover)
                Console.WriteLine($"{name} drops {req.m_amount} {req.m_resItem}");
    }
}

public class Player : MonoBehaviour
{
    public Piece m_selectedPiece;
    public GameObject m_placementGhost;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupPlacementGhost() => m_placementGhost = m_selectedPiece.gameObject;
}
