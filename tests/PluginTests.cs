using soldavex.ValheimMods;
using UnityEngine;
using Xunit;

public class PluginTests
{
    static PluginTests() => new GameObject("loader").AddComponent<BetterStakes>();

    static float Hit(string root, float damage)
    {
        var character = new GameObject("target").AddComponent<Character>();
        var aoe = new GameObject("aoe").AddComponent<Aoe>();
        aoe.gameObject.transform.parent = new GameObject(root).transform;
        aoe.m_damage.m_pierce = damage;
        aoe.OnHit(character);
        return 100 - character.m_health;
    }

    [Fact]
    public void StakeHitsAreMultiplied()
    {
        Assert.Equal(30, Hit("piece_sharpstakes(Clone)", 10));
        Assert.Equal(10, Hit("wolf", 10));
    }
}
