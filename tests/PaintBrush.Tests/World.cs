using UnityEngine;
using Xunit;

// One game world per test run, as the game starts the plug-in once: the tests run one at a time in it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class World
{
    private static Host _host;
    private static float _next;

    public static Host Host => _host ??= new Host();

    /// <summary>A free spot for a test's own pieces, far from those of other tests.</summary>
    public static Vector3 Spot() => new Vector3(_next += 100f, 0f, 0f);

    /// <summary>The brush in hand, no menu, no keys held, no messages.</summary>
    public static Host Ready()
    {
        Host host = Host;
        host.Menu(false);
        foreach (KeyCode key in new[] { KeyCode.LeftShift, KeyCode.LeftAlt, KeyCode.LeftControl })
            Input.SetKey(key, false);
        host.Equip("PaintBrush");
        host.Player.m_messages.Clear();
        return host;
    }
}
