using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.TorsaNix.Entities.Utils;

/// <summary>
/// Boosters taken in turn: each node is a Boostar, in node order. Only the one whose turn it is
/// (currentBoostar) can be entered; launching from it passes the turn to the next, and after the
/// last back to the first.
/// </summary>
[CustomEntity("TorsaNix/BoostarTrack")]
class BoostarTrack : Entity
{
    public int currentBoostar = 0;
    /// <summary>
    /// True from the moment the turn passes until the booster whose turn it is has come back.
    /// </summary>
    public bool advancing = false;
    private Boostar[] boostars;

    public BoostarTrack(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        string sprites = data.Attr("sprites", "objects/boostar/");
        string outline = data.Attr("outline", "objects/boostar/outline");
        Color particleColor = data.HexColor("particleColor", Calc.HexToColor("7cf2b2"));
        bool delayed = data.Bool("delayed", false);
        boostars = new Boostar[data.Nodes.Length];
        // Boostars are placed relative to the track; they add its position themselves.
        for (int i = 0; i < boostars.Length; i++)
            boostars[i] = new Boostar(data.Nodes[i] - data.Position, sprites, outline, particleColor, i, delayed, this);
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        foreach (Boostar boostar in boostars)
            scene.Add(boostar);
    }

    /// <summary>
    /// Called when the booster whose turn it is launches the player.
    /// </summary>
    public void Advance()
    {
        currentBoostar = (currentBoostar + 1) % boostars.Length;
        advancing = true;
    }

    /// <summary>
    /// Called when the booster whose turn it is respawns: the advance is in, it is complete.
    /// </summary>
    public void InAdvance()
    {
        advancing = false;
    }
}
