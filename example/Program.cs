// The host's part: loads the plugin as the loader does, then acts out a game event a line.
using soldavex.ValheimMods;
using UnityEngine;
using static System.Console;

// The plugin goes on a named object the way the loader adds it, and any Awake it defines runs
// inside AddComponent, before the first command is read.
var loader = new GameObject("BepInEx_Manager");
loader.AddComponent<BetterStakes>();
// Each line is a command word followed by space-separated arguments, and reading stops at end of
// input.
for (string line; (line = ReadLine()) != null;)
{
    var words = line.Split(' ');
    switch (words[0])
    {
        case "hit":
            var character = new GameObject("wolf").AddComponent<Character>();
            var aoe = new GameObject("aoe").AddComponent<Aoe>();
            // The area effect hangs under a parent named by the first argument, so that parent is
            // the root of its transform.
            aoe.gameObject.transform.parent = new GameObject(words[1]).transform;
            aoe.m_damage.m_pierce = float.Parse(words[2]);
            aoe.OnHit(character);
            WriteLine($"health {character.m_health}");
            break;
        case "drop":
            var piece = new GameObject(words[1]).AddComponent<Piece>();
            // m_recover starts false, so the drop prints a line only if the plugin turns recovery
            // on.
            piece.m_resources = new[] { new Piece.Requirement { m_resItem = "Wood", m_amount = 4 } };
            piece.DropResources();
            break;
        case "place":
            var player = new GameObject("player").AddComponent<Player>();
            player.m_selectedPiece = new GameObject(words[1]).AddComponent<Piece>();
            player.m_selectedPiece.m_groundOnly = true;
            player.SetupPlacementGhost();
            var ghost = player.m_placementGhost.GetComponent<Piece>();
            WriteLine($"{ghost.m_groundOnly} {ghost.m_notOnTiltingSurface} {ghost.m_notOnWood}");
            break;
        case "unload":
            // Destroy sends OnDestroy to the plugin component, which gives it the chance to undo
            // its setup.
            Object.Destroy(loader);
            break;
    }
}
