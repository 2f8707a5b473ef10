// The player's stand-in for what the Unity inspector holds in the scenes: the object references of each
// component. A reference to a manager or another one-of-a-kind object points at the one that the scenes hold;
// any other reference gets a blank placeholder object of that type under the component (a "...Prefab" one
// as an asset outside the scene), filled the same way a few levels down. Missing art is a blank placeholder.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Player
{
    public static class Inspector
    {
        const int MaxDepth = 6;
        static int building;

        /// <summary>Fields that the game's own loading code fills from another scene; they stay empty here.</summary>
        static readonly HashSet<string> LeftToTheGame = new HashSet<string>
        {
            "GameManager.uiManager", "GameManager.zeroWeight", "GameManager.remoteConfigurationManager", "GameManager.arManager",
            "UIManager.uiWorld", "UIManager.volcano", "UIManager.tutorialVolcanoOverlay", "UIManager.competitiveGameOver",
            "UIManager.cooperativeGameOver", "UIManager.bestiary", "UIManager.bestiaryGO", "UIManager.creditsGO",
            "UIManager.parentalLock", "UIManager.appSettings", "UIManager.appSettingsGO", "UIManager.sendTicket",
            "UIManager.platformDisconnected", "UIManager.zeroWeight", "UIManager.warningScreensCamera", "UIManager.uiBecomeFab",
            "UIManager.preConnect", "UIManager.uiPreConnect", "UIWorld.competitive", "MusicManager.config", "UIGuardianAttackLand._impactClouds",
        };

        /// <summary>While set, placeholders are assets, as what the managers of "globals" reference are prefabs.</summary>
        public static bool AssetsOnly;

        /// <summary>Object prefabs that the code instantiates and then asks for a component.</summary>
        static readonly Dictionary<string, Type[]> PrefabComponents = new Dictionary<string, Type[]>
        {
            { "starPrefab", Star }, { "antiStarPrefab", Star }, { "cursedStarPrefab", Star },
            { "uiBeastPrefab", new[] { typeof(UIBeast) } }, { "miraclePrefab", new[] { typeof(UIMiracle) } },
            { "touchedLayoutPrefab", Layout }, { "extinctLayoutPrefab", Layout }, { "endangeredLayoutPrefab", Layout },
            { "newBeastLayoutPrefab", Layout }, { "newCrossedMigratedBeastLayoutPrefab", Layout },
            { "_rootStackEntry", new[] { typeof(UIStackEntry) } }, { "_artefactPrefab", new[] { typeof(UIArtefactSelectButton), typeof(UnityEngine.UI.Button) } },
            { "fromAshesPrefab", new[] { typeof(UIFromAshesFlash) } },
            { "bestiaryListItem", new[] { typeof(UIBestiaryButton) } },
            { "beastPrefab", new[] { typeof(BeastImageStack) } },
            { "_boulderPrefab", new[] { typeof(UILandAttackBoulder) } }, { "_impactCloudPrefab", new[] { typeof(UILandAttackImpactClouds) } },
            { "endTryAgainPrefab", new[] { typeof(UIPlayAgainForTutorialEnd), typeof(UnityEngine.UI.Button) } },
            { "moonPrefab", new[] { typeof(UIMoon), typeof(UnityEngine.EventSystems.EventTrigger) } },
            { "artefactRowPrefab", new[] { typeof(UnityEngine.UI.Button), typeof(UINavigation.DIYModeUISelectableElement), typeof(TMPro.TextMeshProUGUI) } },
        };
        static Type[] Layout { get { return new[] { typeof(UIZoomedLayout), typeof(PlayAnim) }; } }
        /// <summary>A star, with the bone it turns spooky when it takes one.</summary>
        static Type[] Star { get { return new[] { typeof(global::Star), typeof(ResurrectingBone) }; } }

        /// <summary>Object fields whose components the code asks for: the images it fades, a portal's mask, what a beast's stack resizes.</summary>
        static readonly Dictionary<string, Type[]> ObjectWith = new Dictionary<string, Type[]>
        {
            { "_darkUnderlay", Image }, { "_exposed", Image }, { "_whiteOverlay", Image }, { "_darkOverlay", Image }, { "_shields", Image },
            { "_spiral", Image }, { "_glows", Image }, { "_shockwaves", Image },
            { "_beastMask", new[] { typeof(UnityEngine.UI.Mask), typeof(UnityEngine.UI.Image) } },
            { "beastStack", new[] { typeof(UISetScaleToFillParentRectTransform) } }, { "_clouds", new[] { typeof(Rotate) } },
            { "content", new[] { typeof(CanvasGroup) } },
        };
        static Type[] Image { get { return new[] { typeof(SVGImporter.SVGImage) }; } }

        static readonly HashSet<string> Beside = new HashSet<string> { "UIImmuneCocoon.entrance" };

        /// <summary>Panels that their scene holds hidden until the game shows them.</summary>
        static readonly HashSet<string> Hidden = new HashSet<string>
        {
            "UIPreConnect.slides", "UIPreConnect.doHavePlatform", "UIPreConnect.doHavePlatformHasConnected", "UIPreConnect.troubleshootingGO",
            "UIManager.splash", "UIManager.moreFunGO",
        };

        /// <summary>Inspector lists and arrays that the code reaches into by index, with the count it reaches.</summary>
        static readonly Dictionary<string, int> ListsWithOne = new Dictionary<string, int>
        {
            { "UIImmuneCocoonStream._splats", 1 }, { "UIImmuneCocoon._highlights", 1 }, { "UIImmuneCocoonEntrance._splats", 1 },
            // one a turn of the hex's countdown
            { "UITheHexCountdown._glows", 6 }, { "UITheHexCountdown._shields", 6 }, { "UITheHexCountdown._highlights", 6 },
            { "UITheHexCountdown._shockwaves", 6 }, { "UITheHexCountdown._particleSystems", 6 }, { "UITheHexAppearance._shields", 6 },
            // a star for each pop of the bonus for becoming fabulous (BeastModel.evolutionBonus)
            { "UIBecomeFab.starStartPoints", 5 },
            // a cross's two ancestors; a page for each UISendTicket.Page
            { "UIBestiaryDetail.ancestorButtons", 2 }, { "UISendTicket.pages", 4 },
            // the layers, parts and bits that the code walks over
            { "UICompetitiveLandscape._layers", 3 }, { "UIGuardianDecoration._elements", 3 }, { "UISwirlyBits._rotatingBits", 3 },
            { "UICompetitiveGameOver._fireworks", 3 }, { "UICooperativeGameOver.uiAppears", 3 }, { "UIMiracle.uiWeightCounts", 3 },
            { "ReflectionManager.reflections", 3 }, { "UIMiracle.notFullMoonSprite", 2 }, { "UIMiracle.notFullMoonSpriteFailed", 2 }, { "UILandAttackImpactClouds._clouds", 3 }, { "UILandAttackBoulder._boulderAssets", 1 },
        };

        /// <summary>Sets the inspector values of data/settings.json on a component as it is filled.</summary>
        public static Action<Object> Configure;

        /// <summary>The one-of-a-kind objects built so far, by type.</summary>
        public static readonly Dictionary<Type, Component> Shared = new Dictionary<Type, Component>();

        static bool IsShared(Type t)
        {
            return t.Name.EndsWith("Manager") || t == typeof(UIWorld) || t == typeof(WorldCamera) || t == typeof(BluetoothInterface)
                || t == typeof(UICardArea) || t == typeof(UIArtefactScrollSelect) || t == typeof(UICompetitiveSelmevoPrompt);
        }

        /// <summary>Adds a one-of-a-kind component on its own object in the scene being built.</summary>
        public static T Add<T>() where T : Component { return (T)Add(typeof(T)); }

        public static Component Add(Type type)
        {
            var c = New(type);
            Register(c);
            return c;
        }

        /// <summary>A component on its own object in the scene being built, with what it asks its object for.</summary>
        public static Component New(Type type)
        {
            var go = new GameObject(type.Name);
            go.AddComponent<RectTransform>();
            var c = go.AddComponent(type);
            Blank(c);
            return c;
        }

        /// <summary>A component on its own object under <paramref name="parent"/>, with what it asks its object for.</summary>
        public static T Under<T>(GameObject parent, string name, params Type[] with) where T : Component { return (T)Under(typeof(T), parent, name, with); }

        public static Component Under(Type type, GameObject parent, string name, params Type[] with)
        {
            var go = Child(parent, name);
            foreach (var companion in with) Blank(go.AddComponent(companion));
            var c = go.AddComponent(type);
            Blank(c);
            return c;
        }

        public static void Register(Component c)
        {
            for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) Shared[t] = c;
        }

        /// <summary>Fills the empty object references of the component and of the placeholders it gets.</summary>
        public static void Fill(Object target, int depth = 0)
        {
            if (depth > MaxDepth) return;
            foreach (var f in Fields(target.GetType()))
            {
                var current = f.GetValue(target);
                var key = f.DeclaringType.Name + "." + f.Name;
                if (current is Array array && array.Length == 0 && (typeof(Object).IsAssignableFrom(f.FieldType.GetElementType()) || f.FieldType.GetElementType() == typeof(AnimationCurve)))
                {
                    // an inspector array holds the elements that the code reaches, at least one
                    int length;
                    if (!ListsWithOne.TryGetValue(key, out length)) length = 1;
                    var elements = Array.CreateInstance(f.FieldType.GetElementType(), length);
                    for (int i = 0; i < length; i++) elements.SetValue(Make(f.FieldType.GetElementType(), f.Name, (target as Component)?.gameObject, depth), i);
                    if (elements.GetValue(0) == null) continue;
                    f.SetValue(target, elements);
                    continue;
                }
                int count;
                if (current is System.Collections.IList list && list.Count == 0 && ListsWithOne.TryGetValue(key, out count))
                {
                    for (int i = 0; i < count; i++) list.Add(Make(f.FieldType.GetGenericArguments()[0], f.Name, (target as Component)?.gameObject, depth));
                    continue;
                }
                if (current is Object o ? o != null : current != null) continue;
                if (LeftToTheGame.Contains(key)) continue;
                // the instance that the game makes from the sibling prefab field
                if (target.GetType().GetField(f.Name + "Prefab", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null) continue;
                var owner = (target as Component)?.gameObject;
                // objects that stay shown while their holder hides itself sit beside it
                if (owner != null && owner.transform.parent != null && Beside.Contains(key)) owner = owner.transform.parent.gameObject;
                // "xGO" is the object of the component field "x"
                var component = f.FieldType == typeof(GameObject) && f.Name.EndsWith("GO") ? Fields(target.GetType()).FirstOrDefault(c => c.Name + "GO" == f.Name && typeof(Component).IsAssignableFrom(c.FieldType)) : null;
                if (component != null && component.GetValue(target) as Component == null) component.SetValue(target, Make(component.FieldType, component.Name, owner, depth));
                var value = component != null ? ((Component)component.GetValue(target))?.gameObject : Make(f.FieldType, f.Name, owner, depth);
                if (Hidden.Contains(key)) (value as GameObject ?? ((Component)value).gameObject).SetActive(false);
                if (value != null) f.SetValue(target, value);
            }
            Configure?.Invoke(target);
        }

        /// <summary>The type itself, or for an abstract one the first concrete type derived from it.</summary>
        static Type Concrete(Type type)
        {
            return !type.IsAbstract ? type : type.Assembly.GetTypes().Concat(typeof(GameManager).Assembly.GetTypes())
                .FirstOrDefault(t => !t.IsAbstract && type.IsAssignableFrom(t));
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetCustomAttribute<NonSerializedAttribute>() == null && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)) yield return f;
        }

        static object Make(Type type, string name, GameObject owner, int depth)
        {
            bool asset = owner == null || AssetsOnly || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (type == typeof(GameObject))
            {
                Type[] components;
                if (PrefabComponents.TryGetValue(name, out components))
                    return Engine.Prefab(name, g =>
                    {
                        g.AddComponent<RectTransform>();
                        g.AddComponent<Animator>();
                        foreach (var component in components) { var c = g.AddComponent(component); Blank(c); Fill(c, depth + 1); }
                    });
                var go = asset ? Engine.Prefab(name, g => g.AddComponent<RectTransform>()) : Child(owner, name);
                go.AddComponent<Animator>();
                Type[] with;
                if (ObjectWith.TryGetValue(name, out with)) foreach (var component in with) Blank(go.AddComponent(component));
                return go;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform))
            {
                return (asset ? Engine.Prefab(name, go => go.AddComponent<RectTransform>()) : Child(owner, name)).transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                Component shared;
                if (Shared.TryGetValue(type, out shared)) return shared;
                if (IsShared(type))
                {
                    if (type.IsAbstract || building > 0) return null;
                    shared = Add(type);
                    Fill(shared);
                    return shared;
                }
                type = Concrete(type);
                // beasts on the world are made by the game itself (UIWorld.AddBeast)
                if (type == null || depth >= MaxDepth || type == typeof(UIBeast)) return null;
                if (asset)
                {
                    Component made = null;
                    building++;
                    try { Engine.Prefab(name, go => { go.AddComponent<RectTransform>(); made = go.AddComponent(type); Blank(made); Fill(made, depth + 1); }); }
                    finally { building--; }
                    return made;
                }
                var c = Child(owner, name).AddComponent(type);
                Blank(c);
                Type[] with;
                if (ObjectWith.TryGetValue(name, out with)) foreach (var component in with) Blank(c.gameObject.AddComponent(component));
                Fill(c, depth + 1);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract && depth < MaxDepth)
            {
                var so = ScriptableObject.CreateInstance(type);
                so.name = name;
                Fill(so, depth + 1);
                return so;
            }
            if (type == typeof(SVGImporter.SVGAsset)) return BlankArt();
            if (type == typeof(AnimationCurve)) return AnimationCurve.Linear(0, 0, 1, 1);
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
            {
                var blank = (Object)Activator.CreateInstance(type);
                blank.name = name;
                return blank;
            }
            return null;
        }

        /// <summary>Blank art, as wide as the screen.</summary>
        public static SVGImporter.SVGAsset BlankArt()
        {
            var art = ScriptableObject.CreateInstance<SVGImporter.SVGAsset>();
            art.bounds = new Bounds(Vector3.zero, new Vector3(UIManager.SCREEN_OUTER_WIDTH, UIManager.SCREEN_OUTER_WIDTH, 0));
            return art;
        }

        /// <summary>Components that a component asks its own object for.</summary>
        static readonly Dictionary<Type, Type> Companions = new Dictionary<Type, Type>
        {
            { typeof(FadeInOutNebula), typeof(SVGImporter.SVGRenderer) }, { typeof(LimitCameraAspectRatio), typeof(Camera) },
            { typeof(ScaleCameraViewportBehaviour), typeof(Camera) }, { typeof(WorldCamera), typeof(Camera) },
            { typeof(PlayAnim), typeof(Animator) }, { typeof(UISetNudgeAnimParam), typeof(Animator) },
            { typeof(StarSocket), typeof(SVGImporter.SVGImage) }, { typeof(UIArtefactScrollSelect), typeof(UnityEngine.UI.ScrollRect) },
        };

        static void Blank(Component c)
        {
            Type companion;
            if (Companions.TryGetValue(c.GetType(), out companion) && c.GetComponent(companion) == null) Blank(c.gameObject.AddComponent(companion));
            if (c is UnityEngine.UI.ScrollRect scroll)
            {
                scroll.viewport = Child(c.gameObject, "viewport").GetComponent<RectTransform>();
                scroll.content = Child(scroll.viewport.gameObject, "content").GetComponent<RectTransform>();
            }
            if (c is UnityEngine.UI.Button)
            {
                c.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
                c.gameObject.AddComponent<Animator>();
            }
            if (c is SVGImporter.SVGRenderer renderer && renderer.vectorGraphics == null) renderer.vectorGraphics = BlankArt();
            if (c is SVGImporter.SVGImage image && image.vectorGraphics == null) image.vectorGraphics = BlankArt();
        }

        /// <summary>An empty object under <paramref name="owner"/>, with a RectTransform.</summary>
        public static GameObject Child(GameObject owner, string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(owner.transform, false);
            return go;
        }
    }
}
