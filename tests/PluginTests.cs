/*
 * Drives the plugin against the stub game under xUnit. One plugin is loaded for the whole class by
 * the static constructor. Before each test, the config file is rewritten and reloaded so that
 * settings from earlier tests don't carry over. Hit and Place build the same small scenes as the
 * example host and report the damage dealt or the ghost's placement flags. Because the plugin and
 * its config file are shared by all tests, a test that unloads the plugin loads a new one before
 * it ends.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using soldavex.ModSdk;
using soldavex.ValheimMods;
using UnityEngine;
using Xunit;

public class PluginTests
{
    static PluginTests()
    {
        // Under this culture a culture-sensitive parse reads "3.0" as 30, because the dot is a
        // group separator. The 30 damage expected below therefore holds only if the setting is
        // parsed culture-invariantly.
        CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE"); // decimal comma
        new GameObject("loader").AddComponent<BetterStakes>();
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with multiplier 3 for
    /// piece_sharpstakes and 0 for piece_zero.
    /// </summary>
    public PluginTests() => Configure("piece_sharpstakes,3.0;piece_zero,0");

    static void Configure(string stakes, string stone = "True", string level = "Info", bool reload = true)
    {
        var config = BetterStakes.GetInstance().Config;
        File.WriteAllText(config.ConfigFilePath,
            $"[Utility]\nLogLevel = {level}\n[Placement]\nAllow On Stone = {stone}\n[Stakes]\nStake Pieces = {stakes}");
        // With reload false, nothing tells the config to re-read the file, so a change can only
        // arrive if the plugin notices the edit on its own.
        if (reload)
            config.Reload();
    }

    static float Hit(string root)
    {
        var character = new GameObject("wolf").AddComponent<Character>();
        var aoe = new GameObject("aoe").AddComponent<Aoe>();
        // The root of the aoe's transform is the parent named root, and the expected damages below
        // vary only with that name.
        aoe.gameObject.transform.parent = new GameObject(root).transform;
        aoe.m_damage.m_pierce = 10;
        aoe.OnHit(character);
        // Returns the health lost: 10 pierce with multiplier 3 gives 30.
        return 100 - character.m_health;
    }

    static Piece Place(string name)
    {
        var player = new GameObject("player").AddComponent<Player>();
        player.m_selectedPiece = new GameObject(name).AddComponent<Piece>();
        player.m_selectedPiece.m_groundOnly = true;
        player.SetupPlacementGhost();
        return player.m_placementGhost.GetComponent<Piece>();
    }

    [Fact]
    public void StakeHitsAreMultipliedOnce()
    {
        // A hit with no target must not throw.
        new GameObject("piece_sharpstakes").AddComponent<Aoe>().OnHit(null);
        // The wolf is unlisted, so it takes 10. The clone name matches piece_sharpstakes once the
        // suffix is stripped, so it takes 10 × 3 = 30. piece_zero takes 10 × 0 = 0.
        Assert.Equal(new float[] { 10, 30, 0 }, new[] { "wolf", "piece_sharpstakes(Clone)", "piece_zero" }.Select(Hit));
    }

    [Fact]
    public void StakePiecesSettingSkipsBadEntries()
    {
        // piece_b has no value, piece_c has no number and piece_d has three fields, so all three
        // keep 10. " piece_a , 2.0" is trimmed to 2, and the first piece_a wins: 20, not 40.
        // piece_sharpstakes is no longer listed, so it takes 10.
        Configure("piece_b;piece_c,x;piece_d,1,2; piece_a , 2.0;piece_a,4");
        Assert.Equal(new float[] { 20, 10, 10, 10, 10 },
            new[] { "piece_a", "piece_b", "piece_c", "piece_d", "piece_sharpstakes" }.Select(Hit));
    }

    [Fact]
    public void StakesRecoverAllResources()
    {
        foreach (var name in new[] { "piece_sharpstakes", "wood_wall" })
        {
            var piece = new GameObject(name).AddComponent<Piece>();
            piece.m_resources = new[] { new Piece.Requirement(), new Piece.Requirement() };
            piece.DropResources();
            // Only the stake piece is expected to have every requirement switched to recover.
            Assert.All(piece.m_resources, r => Assert.Equal(name != "wood_wall", r.m_recover));
        }
    }

    [Fact]
    public void StakeGhostsArePlaceableOnStone()
    {
        var ghost = Place("piece_sharpstakes");
        Assert.Equal((false, true, true), (ghost.m_groundOnly, ghost.m_notOnTiltingSurface, ghost.m_notOnWood));
        // For placement, a name carrying the clone suffix is not treated as a stake.
        Assert.True(Place("piece_sharpstakes(Clone)").m_groundOnly);
        // With Allow On Stone off, the ghost keeps its ground-only flag.
        Configure("piece_sharpstakes,3.0", "False");
        Assert.True(Place("piece_sharpstakes").m_groundOnly);
    }

    [Fact]
    public void FileEditsApplyWhileRunning()
    {
        Configure("piece_sharpstakes,7.0", level: "Debug", reload: false);
        // Polls up to 100 times at 50 ms, about five seconds, until 10 pierce × 7 = 70 shows that
        // the file edit took effect.
        for (int i = 0; i < 100 && Hit("piece_sharpstakes") != 70; i++)
            System.Threading.Thread.Sleep(50);
        Assert.Equal(70, Hit("piece_sharpstakes"));
        Assert.Equal(Logging.LogLevels.Debug, BetterStakes.Log.LogLevel);
    }

    [Fact]
    public void UnloadingRemovesThePatches()
    {
        Object.Destroy(BetterStakes.GetInstance().gameObject);
        Assert.Equal(10, Hit("piece_sharpstakes"));
        // Loads a fresh plugin so that later tests in the same run still have one.
        new GameObject("loader").AddComponent<BetterStakes>();
    }
}
