// The example host: a stand-in for the game and its mod loader, not part of the mod. It lays out a small
// world as the game does (HUD, build menu, key hints, the vanilla prefabs the mod clones), loads the
// plug-in as the loader does, raises the framework's events, makes a player and places pieces. Then it
// runs frames and sets the input that Program.cs reads from typed lines (the tests drive it as well).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public sealed class Host
{
    public readonly BaseUnityPlugin Plugin;
    public readonly Player Player;
    public readonly List<Piece> Pieces = new List<Piece>();
    public readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
    public readonly GameObject BuildHints, MenuHints;
    public Piece Hovered => Player.m_hoveringPiece;

    public Host(string configDir = null)
    {
        Paths.ConfigPath = configDir ?? Path.Combine(Path.GetTempPath(), "paintbrush-example", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Paths.ConfigPath);

        new GameObject("EventSystem", typeof(EventSystem));
        new GameObject("_NetScene", typeof(ZNetScene));
        new GameObject("_ObjectDB", typeof(ObjectDB));
        foreach (Type type in new[] { typeof(Menu), typeof(InventoryGui), typeof(Chat), typeof(Console), typeof(Minimap), typeof(UnifiedPopup), typeof(GameCamera) })
            new GameObject(type.Name, type);
        TextInput.instance = new GameObject("TextInput").AddComponent<TextInput>();
        TextInput.instance.m_panel = Child(TextInput.instance.transform, "panel");
        TextInput.instance.m_panel.SetActive(false);
        BuildHud();
        KeyHints hints = new GameObject("KeyHints").AddComponent<KeyHints>();
        hints.m_buildHints = BuildHints = HintBlock(hints.transform, "BuildHints", "Place", "Remove", "Copy");
        hints.m_buildUIHints = MenuHints = HintBlock(hints.transform, "BuildMenuHints", "Favorite", "Search", "Close");
        BuildPrefabs();

        // The loader finds the class that carries [BepInPlugin] and starts it.
        Type pluginType = typeof(PaintBrush.PaintBrushPlugin).Assembly.GetTypes()
            .First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        Plugin = Chainloader.Load(pluginType);
        PrefabManager.RaiseVanillaPrefabsAvailable();
        PieceManager.RaisePiecesRegistered();
        ItemManager.RaiseItemsRegistered();
        PrefabManager.RaisePrefabsRegistered();
        GUIManager.RaiseCustomGUIAvailable();

        Player = new GameObject("Player", typeof(ZNetView)).AddComponent<Player>();
        Player.SetLocalPlayer();
        GameObject hammer = Prefabs["Hammer"];
        ItemDrop.ItemData hammerItem = hammer.GetComponent<ItemDrop>().m_itemData.Clone();
        hammerItem.m_dropPrefab = hammer;
        Player.GetInventory().AddItem(hammerItem);
        Frames(1);
    }

    // ----- the world -----

    private static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    private static TextMeshProUGUI Label(Transform parent, string name, string text)
    {
        TextMeshProUGUI label = Child(parent, name).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static void BuildHud()
    {
        Hud hud = new GameObject("Hud").AddComponent<Hud>();
        BuildUi ui = Child(hud.transform, "BuildHud").AddComponent<BuildUi>();
        hud.m_buildUi = ui;
        RectTransform bar = (RectTransform)Child(ui.transform, "bar").transform;
        bar.sizeDelta = new Vector2(1100f, 700f);
        hud.m_pieceSelectionWindow = bar.gameObject;
        Transform window = Child(bar, "SelectionWindow").transform;
        ui.m_tabContainer = (RectTransform)Child(window, "Tabs").transform;
        Label(ui.m_tabContainer, "Tab", "Building");
        Child(window, "InputHelp");
        Child(window, "TabBorder").SetActive(false);
        ui.m_pieceView = (RectTransform)Child(window, "PieceView").transform;
        ui.m_pieceView.sizeDelta = new Vector2(1000f, 500f);
        hud.HidePieceSelection();
    }

    /// <summary>A block of key hint rows, each a text and a key image with its own text.</summary>
    private static GameObject HintBlock(Transform parent, string name, params string[] rows)
    {
        GameObject block = Child(parent, name);
        Transform keyboard = Child(block.transform, "Keyboard").transform;
        foreach (string row in rows)
        {
            Transform item = Child(keyboard, row).transform;
            Label(item, "Text", row);
            Label(Child(item, "key_bkg").transform, "Key", "$KEY_" + row);
        }
        block.SetActive(false);
        return block;
    }

    private GameObject Prefab(string name, params Type[] components)
    {
        ZNetView.m_forceDisableInit = true;
        try
        {
            GameObject prefab = new GameObject(name, new[] { typeof(ZNetView) }.Concat(components).ToArray());
            Prefabs[name] = prefab;
            ZNetScene.instance.AddPrefab(prefab);
            return prefab;
        }
        finally
        {
            ZNetView.m_forceDisableInit = false;
        }
    }

    private static Texture2D Texture(string name, Color color)
    {
        Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = name };
        texture.SetPixels(Enumerable.Repeat(color, 16).ToArray());
        texture.Apply();
        return texture;
    }

    private static void Model(GameObject owner, string path, Texture texture)
    {
        Transform parent = owner.transform;
        foreach (string part in path.Split('/'))
        {
            Transform next = parent.Find(part);
            parent = next != null ? next : Child(parent, part).transform;
        }
        Material material = new Material(Shader.Find("Custom/Piece")) { name = texture.name + "_mat" };
        material.SetTexture("_MainTex", texture);
        parent.gameObject.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = "cube" };
        parent.gameObject.AddComponent<MeshRenderer>().sharedMaterials = new[] { material };
    }

    private GameObject BuildPiece(string name, string displayName, Piece.PieceCategory category, Color color, Vector3 size)
    {
        GameObject prefab = Prefab(name, typeof(Piece), typeof(WearNTear));
        Piece piece = prefab.GetComponent<Piece>();
        piece.m_name = displayName;
        piece.m_category = category;
        Model(prefab, "New", Texture(name + "_tex", color));
        GameObject model = prefab.transform.Find("New").gameObject;
        model.layer = LayerMask.NameToLayer("piece");
        model.AddComponent<BoxCollider>().size = size;
        return prefab;
    }

    private void BuildPrefabs()
    {
        GameObject repair = Prefab("piece_repair", typeof(Piece));
        repair.GetComponent<Piece>().m_name = "$piece_repair";
        repair.GetComponent<Piece>().m_repairPiece = true;

        GameObject tableObject = Prefab("_HammerPieceTable", typeof(PieceTable));
        PieceTable table = tableObject.GetComponent<PieceTable>();
        table.m_pieces.Add(BuildPiece("wood_wall", "$piece_woodwall", Piece.PieceCategory.BuildingWorkbench, new Color(0.55f, 0.38f, 0.2f), new Vector3(2f, 2f, 0.2f)));
        table.m_pieces.Add(BuildPiece("wood_floor", "$piece_woodfloor", Piece.PieceCategory.BuildingWorkbench, new Color(0.5f, 0.35f, 0.18f), new Vector3(2f, 0.2f, 2f)));
        table.m_pieces.Add(BuildPiece("stone_wall", "$piece_stonewall", Piece.PieceCategory.BuildingStonecutter, new Color(0.5f, 0.5f, 0.5f), new Vector3(2f, 2f, 0.2f)));
        table.m_pieces.Add(repair);

        GameObject hammer = Prefab("Hammer", typeof(ItemDrop));
        ItemDrop.ItemData.SharedData shared = hammer.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_name = "$item_hammer";
        shared.m_buildPieces = table;
        shared.m_attack.m_attackAnimation = "swing_hammer";
        hammer.GetComponent<ItemDrop>().m_itemData.m_dropPrefab = hammer;
        Model(hammer, "attach/hammer", Texture("hammer_tex", new Color(0.4f, 0.3f, 0.2f)));
        ObjectDB.instance.m_items.Add(hammer);

        GameObject splash = Prefab("vfx_BloodHit", typeof(ParticleSystem));
        Material blood = new Material(Shader.Find("Particles/Standard")) { name = "blood" };
        blood.SetColor("_Color", new Color(0.6f, 0f, 0f));
        splash.AddComponent<ParticleSystemRenderer>().sharedMaterials = new[] { blood };
        Prefab("sfx_build_hoe");
    }

    // ----- running -----

    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            StubEngine.Frame();
    }

    /// <summary>Holds or lets go of keys (and mouse buttons, as Mouse0...), then runs a frame.</summary>
    public void Key(bool down, params KeyCode[] keys)
    {
        foreach (KeyCode key in keys)
            Input.SetKey(key, down);
        Frames(1);
    }

    /// <summary>Presses and lets go, a frame each, with the modifiers held throughout.</summary>
    public void Press(KeyCode key, params KeyCode[] held)
    {
        foreach (KeyCode modifier in held)
            Input.SetKey(modifier, true);
        Key(true, key);
        Key(false, key);
        foreach (KeyCode modifier in held)
            Input.SetKey(modifier, false);
        // The tool is used at most once per place delay.
        Frames(30);
    }

    /// <summary>Button 0 is left (Attack: paint), 1 right (the build menu), 2 middle (Remove: clear; with Shift, copy).</summary>
    public void Click(int button, params KeyCode[] held) => Press(KeyCode.Mouse0 + button, held);

    public void Hover(Piece piece)
    {
        Player.m_hoveringPiece = piece;
        if (piece != null)
            Player.m_placePoint = piece.transform.position;
        Frames(1);
    }

    /// <summary>Puts an item of the inventory in hand: by prefab name, or the paint brush from its key.</summary>
    public void Equip(string item)
    {
        if (item == "PaintBrush")
        {
            if (Player.GetRightItem()?.m_dropPrefab?.name != "PaintBrush")
                Press(KeyCode.O);
            return;
        }
        Player.EquipItem(Player.GetInventory().GetAllItems().First(i => i.m_dropPrefab != null && i.m_dropPrefab.name == item));
        Frames(1);
    }

    /// <summary>Selects the piece of that prefab name in the tool in hand.</summary>
    public void Select(string prefab)
    {
        PieceTable table = Player.m_buildPieces;
        table.SetSelected(table.m_pieces.FindIndex(p => p.name == prefab));
        Frames(1);
    }

    public Piece Place(string prefab, Vector3 position)
    {
        Piece placed = Track(() => Player.PlacePiece(Prefabs[prefab].GetComponent<Piece>(), position, Quaternion.identity, false));
        Frames(1);
        return placed;
    }

    /// <summary>Uses the tool in hand at a spot, as a left click does; a piece it places joins Pieces.</summary>
    public Piece Build(Vector3 at)
    {
        Player.m_placePoint = at;
        Frames(1);
        return Track(() => Click(0));
    }

    /// <summary>Runs a placement and adds the piece it made, if any, to Pieces.</summary>
    private Piece Track(Action place)
    {
        int before = Piece.s_allPieces.Count;
        place();
        Piece placed = Piece.s_allPieces.Count > before ? Piece.s_allPieces[Piece.s_allPieces.Count - 1] : null;
        if (placed != null)
            Pieces.Add(placed);
        return placed;
    }

    /// <summary>Unloads a piece and loads it again from its saved data, as when its area comes back in view.</summary>
    public Piece Reload(Piece piece)
    {
        ZDO zdo = piece.GetComponent<ZNetView>().GetZDO();
        int index = Pieces.IndexOf(piece);
        Vector3 position = piece.transform.position;
        UnityEngine.Object.Destroy(piece.gameObject);
        Piece back = ZNetScene.instance.CreateObject(zdo).GetComponent<Piece>();
        back.transform.position = position;
        Pieces[index] = back;
        Frames(1);
        return back;
    }

    public void Menu(bool open)
    {
        if (open)
            Hud.instance.ShowPieceSelection();
        else
            Hud.instance.HidePieceSelection();
        // The panel follows the menu in the first frame, the key hints follow the panel in the next.
        Frames(2);
    }

    // ----- the user interface -----

    /// <summary>The n-th (from 0) active object of that name in the HUD, depth first.</summary>
    public GameObject Ui(string name, int index = 0) =>
        Hud.instance.GetComponentsInChildren<Transform>().Select(t => t.gameObject)
            .Where(go => go.name == name && go.activeInHierarchy).ElementAtOrDefault(index)
        ?? throw new ArgumentException($"No {name} #{index} on screen.");

    /// <summary>The on-screen object that shows this text (a menu row, a label).</summary>
    public GameObject UiText(string text) =>
        Hud.instance.GetComponentsInChildren<Graphic>().FirstOrDefault(g => (g is TMP_Text tmp ? tmp.text : (g as Text)?.text) == text)?.gameObject
        ?? throw new ArgumentException($"No \"{text}\" on screen.");

    private static PointerEventData Pointer(GameObject target, PointerEventData.InputButton button, Vector2 fraction)
    {
        RectTransform rect = (RectTransform)target.transform;
        Rect r = rect.rect;
        Vector3 point = rect.TransformPoint(new Vector3(r.xMin + fraction.x * r.width, r.yMin + fraction.y * r.height, 0f));
        return new PointerEventData(EventSystem.current) { button = button, position = point, pointerPress = target, clickCount = 1 };
    }

    /// <summary>Sends the event to the first object from target up that handles it, as the engine does.</summary>
    private static void Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
    {
        for (Transform t = target.transform; t != null; t = t.parent)
        {
            T[] handlers = t.gameObject.GetComponents<T>();
            if (handlers.Length == 0)
                continue;
            foreach (T handler in handlers)
                call(handler);
            return;
        }
    }

    public void PointerOver(GameObject target, bool over)
    {
        PointerEventData data = Pointer(target, PointerEventData.InputButton.Left, new Vector2(0.5f, 0.5f));
        if (over)
            Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
        else
            Send<IPointerExitHandler>(target, h => h.OnPointerExit(data));
        Frames(1);
    }

    /// <summary>A click at a point given as fractions of the target's size (0,0 its lower left).</summary>
    public void ClickUi(GameObject target, int button = 0, float x = 0.5f, float y = 0.5f)
    {
        PointerEventData data = Pointer(target, (PointerEventData.InputButton)button, new Vector2(x, y));
        Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
        Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
        Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
        Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        Send<IPointerExitHandler>(target, h => h.OnPointerExit(data));
        Frames(1);
    }

    /// <summary>Drags from one object and lets go over another (null: over nothing, far away).</summary>
    public void DragUi(GameObject from, GameObject to)
    {
        PointerEventData data = Pointer(from, PointerEventData.InputButton.Left, new Vector2(0.5f, 0.5f));
        data.pointerDrag = from;
        Send<IPointerDownHandler>(from, h => h.OnPointerDown(data));
        Send<IBeginDragHandler>(from, h => h.OnBeginDrag(data));
        data.dragging = true;
        data.position = to != null ? Pointer(to, data.button, new Vector2(0.5f, 0.5f)).position : new Vector2(-5000f, -5000f);
        Send<IDragHandler>(from, h => h.OnDrag(data));
        if (to != null)
            Send<IDropHandler>(to, h => h.OnDrop(data));
        Send<IEndDragHandler>(from, h => h.OnEndDrag(data));
        Frames(1);
    }

    /// <summary>Types into an input field and leaves it, as a user who clicks in, types and presses Enter.</summary>
    public void TypeUi(GameObject target, string text)
    {
        InputField field = target.GetComponentInChildren<InputField>(true) ?? target.GetComponentInParent<InputField>();
        field.ActivateInputField();
        Frames(1);
        field.text = text;
        field.DeactivateInputField();
        Frames(1);
    }

    /// <summary>Answers the game's text box (naming a palette) or its yes/no question.</summary>
    public void Answer(string text)
    {
        if (UnifiedPopup.IsVisible() && UnifiedPopup.instance.m_popupStack.Peek() is YesNoPopup popup)
        {
            if (text == "yes") popup.yesCallback(); else popup.noCallback();
        }
        else if (TextInput.IsVisible())
        {
            TextInput.instance.OnEnter(text);
        }
        Frames(1);
    }

    // ----- what is on screen -----

    private static string Texts(GameObject root) =>
        string.Join(" ", root.GetComponentsInChildren<Graphic>()
            .Select(g => g is TMP_Text tmp ? tmp.text : g is Text text ? text.text : null)
            .Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>The active rows of a hint block, each as its texts.</summary>
    public List<string> HintRows(GameObject block)
    {
        Transform keyboard = block.transform.Find("Keyboard");
        if (!block.activeInHierarchy || keyboard == null)
            return new List<string>();
        return keyboard.Cast<Transform>().Where(row => row.gameObject.activeSelf).Select(row => Texts(row.gameObject)).ToList();
    }

    /// <summary>The texts shown by the build menu: its title, the panel's labels and fields.</summary>
    public string MenuText() => Hud.IsPieceSelectionVisible() ? Texts(Hud.instance.m_buildUi.gameObject) : "";

    /// <summary>The colour on screen of each swatch (empty slots as "-"), in panel order.</summary>
    public List<string> Swatches() =>
        Hud.instance.GetComponentsInChildren<Image>().Where(i => i.gameObject.name == "Swatch")
            .Select(i => i.color.a < 0.95f ? "-" : Hex(i.color)).ToList();

    /// <summary>What the player sees on a piece: the colour of its first material's texture, or its name where that can't be read.</summary>
    public static string Shown(Piece piece)
    {
        Texture texture = piece.GetComponentInChildren<MeshRenderer>().sharedMaterials[0].mainTexture;
        return texture is Texture2D readable && readable.isReadable ? "#" + Hex(readable.GetPixel(0, 0)) : texture.name;
    }

    public static string Hex(Color color)
    {
        Color32 c = color;
        return $"{c.r:X2}{c.g:X2}{c.b:X2}";
    }
}
