// Stand-in for the hammer plug-in that the brush asks about its selection and piece types (see
// src/Brush/HammerBridge.cs): plain working replacement, not that plug-in. It carries the GUID the
// bridge looks for; the example and the tests load it with Chainloader.Load. It keeps its own list of
// selected pieces and sorts pieces into types by their prefab; it never moves pieces or places copies.
using System.Collections.Generic;
using BepInEx;

[BepInPlugin(Guid, "Hammer", "1.0.0")]
public sealed class HammerPlugin : BaseUnityPlugin
{
    public const string Guid = "modauthor.hammer";

    /// <summary>The pieces the hammer has selected.</summary>
    public static readonly List<Piece> Selected = new List<Piece>();

    public static bool IsSelected(Piece piece) => Selected.Contains(piece);

    /// <summary>One type a prefab.</summary>
    public static int TypeOf(Piece piece) => Utils.GetPrefabName(piece.gameObject).GetStableHashCode();

    public static List<Piece> Selection() => new List<Piece>(Selected);

    public static bool MovingOrPlacingCopy() => false;
}
