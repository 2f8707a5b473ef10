// The player's scene builders: for each scene name, the objects that the scene holds, with their components and
// references set as the inspector would (Inspector.Fill), and the game data read from data/ (GameData).
using System.Linq;
using UINavigation;
using UnityEngine;
using UnityEngine.Events;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;

namespace Player
{
    public static class Scenes
    {
        public const string First = "quick_loader";

        public static void Register(GameData data)
        {
            Inspector.Shared.Clear();
            Inspector.Configure = data.Configure;
            Engine.RegisterScene(First, () => new GameObject("QuickLoader").AddComponent<QuickLoader>());
            Engine.RegisterScene("globals", () =>
            {
                var bluetooth = Inspector.Add<BluetoothManagerBoth>();
                bluetooth.firmwareInitData = data.firmwareInit;
                bluetooth.firmwareData = data.firmware;
                Inspector.Add<BeastModel>();
                Inspector.Add<JukeRandomness>();
                Inspector.Add<DebugUI>();
                // developer aids, off as their fields leave them unless data/settings.json turns them on
                Inspector.Fill(Inspector.Add<MonkeyTester>());
                Inspector.Fill(Inspector.Add<TimeMachine>());
                Inspector.Add<FPSDisplay>();
                var gameManager = Inspector.Add<GameManager>();
                Inspector.AssetsOnly = true;
                Inspector.Fill(gameManager);
                Inspector.AssetsOnly = false;
                data.Apply(gameManager);
                // the tare button, which a TV remote starts on
                var zeroWeight = Screen<ZeroWeight>();
                Object.DestroyImmediate(zeroWeight.tareSelectabe.gameObject);
                zeroWeight.tareSelectabe = Selectable(zeroWeight.tareButton.gameObject, zeroWeight.OnPressTare, true);
            });
            Engine.RegisterScene("font_changer", () => Inspector.Fill(Inspector.Add<Localization.FontChangeManager>()));
            Engine.RegisterScene("main", () =>
            {
                var worldCamera = Inspector.Add<WorldCamera>();
                worldCamera.gameObject.AddComponent<LimitCameraAspectRatio>();
                Inspector.Fill(worldCamera);
                var uiManager = Inspector.Add<UIManager>();
                Inspector.Fill(uiManager);
                // the sleep setting follows the screen shown; the pillarbox bars show on screens wider than 16:9
                new GameObject("ScreenIdle").AddComponent<ScreenIdle>();
                Inspector.Fill(Inspector.Add<RemoteConfigurationManager>());
                Inspector.Under<PillarboxRequirementCheck>(uiManager.gameObject, "pillarbox");
                Inspector.Fill(Inspector.Under<UIMandala>(uiManager.becomeFab.gameObject, "mandala"));
                StoreDemo(uiManager.storeDemoOverlay, data);
                // the main menu's bestiary button shows how many beasts are new; every button is off during transitions
                var splash = uiManager.splash;
                Inspector.Fill(Inspector.Under<UIBestiaryButtonWithBadge>(splash.gameObject, "bestiary button", typeof(UnityEngine.UI.Button)));
                MainMenuRemote(uiManager);
                splash._allButtons = splash.GetComponentsInChildren<UnityEngine.UI.Button>(true).ToList();
                // the TV remote's way back from the shop's more-fun screen, the tutorial intro and DIY mode; the
                // tutorial intro's next button takes the remote's main button
                WayBack(uiManager.moreFunGO, Selectable(Inspector.Child(uiManager.moreFunGO, "back button"), uiManager.ShowMainMenu, true));
                var intro = uiManager.tutorialIntro;
                foreach (var part in intro.pages.Concat(new[] { intro.previousButton, intro.nextButton, intro.xButton.gameObject })) part.transform.SetParent(intro.go.transform, false);
                WayBack(intro.go, Selectable(intro.xButton.gameObject, intro.QuitTutorial));
                Wire(intro.nextButton, intro.NextPage).gameObject.AddComponent<OnMainButtonPressed>();
                var diy = uiManager.diyMode;
                diy.gameObject.AddComponent<DIYModeUINavigation>().m_Scrollarea = diy.content.AddComponent<UnityEngine.UI.ScrollRect>();
                WayBack(diy.gameObject, Selectable(Inspector.Child(diy.gameObject, "back button"), diy.OnClickBack));
            });
            Engine.RegisterScene("volcano", () =>
            {
                var volcano = Screen<UIVolcano>();
                volcano.sideAssets = Enumerable.Range(0, 6).Select(i => Inspector.BlankArt()).ToArray();
                Inspector.Fill(Inspector.Under<Spawner>(volcano.gameObject, "lava"));
            });
            Engine.RegisterScene("game_over", () =>
            {
                var cooperativeGameOver = Screen<UICooperativeGameOver>();
                cooperativeGameOver.gameObject.AddComponent<CanvasFromCameraScaler>();
                var competitiveGameOver = Screen<UICompetitiveGameOver>();
                competitiveGameOver.gameObject.AddComponent<CanvasFromCameraScaler>();
                // a TV remote starts on play again, with the main menu to its left and more fun (or sharing) to its right
                foreach (var gameOver in new BaseUIGameOver[] { cooperativeGameOver, competitiveGameOver })
                {
                    var playAgain = Selectable(gameOver.playAgainButton, gameOver.Replay, true);
                    Beside(Selectable(gameOver.mainMenuButton, gameOver.MainMenu), playAgain);
                    Beside(playAgain, Selectable(gameOver.moreFunButton, gameOver.ShowMoreFun));
                }
                Selectable(cooperativeGameOver._shareButton, cooperativeGameOver.Share).m_NavLeft = cooperativeGameOver.playAgainButton.GetComponent<UISelectableElement>();
                // one configuration for each set of winning regions
                competitiveGameOver._winnerConfigurations = Enumerable.Range(1, 7).Select(mask => new UICompetitiveGameOver.WinnerConfiguration
                {
                    winners = GameData.Regions.Where((r, i) => (mask & (1 << i)) != 0).ToList(),
                    liquidFront = Inspector.BlankArt(),
                    liquidBack = Inspector.BlankArt(),
                    innerDecoration = Inspector.BlankArt(),
                    outerDecoration = Inspector.BlankArt(),
                }).ToList();
                // each firework flies from a start point to an end point in its region's colours
                foreach (var firework in competitiveGameOver._fireworks)
                {
                    firework._regionDefinitions = GameData.Regions.Select(region => new BeastFirework.RegionDefinition { region = region, trailParticle = new Material((Shader)null) { name = region + " trail" } }).ToList();
                    var points = new BeastFirework.FireworkPoints { startPoints = new[] { Point(firework, "start", 0) }, endPoints = new[] { Point(firework, "end", 600) } };
                    firework._fireworkPoints = new[] { points };
                }
            });
            Engine.RegisterScene("bestiary_screen", () =>
            {
                var bestiary = Inspector.Under<UIBestiaryManager>(new GameObject("bestiary canvas").AddComponent<Canvas>().gameObject, "bestiary");
                Inspector.Fill(bestiary);
                // a TV remote's buttons: back, the swap to the fabulous beasts (the elementals button) and the two ancestors
                Selectable(bestiary.backButton.gameObject, bestiary.OnClickBack);
                Object.DestroyImmediate(bestiary.swapToFabButton.gameObject);
                bestiary.swapToFabButton = bestiary.elementalsButtonGO.AddComponent<UISelectableElement>();
                var ancestors = bestiary.detail.ancestorButtons;
                Object.DestroyImmediate(bestiary.m_AncestryOneButton.gameObject);
                Object.DestroyImmediate(bestiary.m_AncestryTwoButton.gameObject);
                bestiary.m_AncestryOneButton = Selectable(ancestors[1].gameObject, ancestors[1].OnClick);
                bestiary.m_AncestryTwoButton = Selectable(ancestors[0].gameObject, ancestors[0].OnClick);
                var navigation = bestiary.gameObject.AddComponent<BestiaryUINavigation>();
                navigation.m_SwapToFabButton = bestiary.swapToFabButton;
                navigation.m_Scrollarea = bestiary.list.AddComponent<UnityEngine.UI.ScrollRect>();
                WayBack(bestiary.gameObject, bestiary.backButton);
            });
            Engine.RegisterScene("settings_screens", () =>
            {
                // the settings screen shows the base's battery level
                var settings = Screen<UIAppSettings>();
                Inspector.Fill(Inspector.Under<UISettingsMenuBatteryLevel>(settings.gameObject, "battery level"));
                // a TV remote starts on the credits button, above report a bug and DIY mode, below the back button
                var showCredits = Selectable(settings.showCreditsButton, settings.OnClickShowCredits, true);
                var settingsBack = Selectable(Inspector.Child(settings.gameObject, "back button"), settings.OnClickBack);
                var reportBug = Selectable(Inspector.Child(settings.gameObject, "report bug button"), settings.OnClickReportBug);
                Above(settingsBack, showCredits);
                Above(showCredits, reportBug);
                Above(reportBug, Selectable(settings.diyModeButton, settings.OnClickDIYMode));
                WayBack(settings.gameObject, settingsBack);
                // the credits scroll while a TV remote is on them, then it moves to their exit button
                var credits = Screen<UICredits>();
                var creditsNavigation = credits.gameObject.AddComponent<CreditsUINavigation>();
                creditsNavigation.m_credits = credits;
                creditsNavigation.m_Scrollarea = credits.scrollRect;
                creditsNavigation.m_ScrollSelectable = credits.scrollRect.gameObject.AddComponent<UISelectableElement>();
                creditsNavigation.m_ScrollSelectable.m_SelectedWhenShown = true;
                creditsNavigation.m_ExitSelectable = Selectable(Inspector.Child(credits.gameObject, "x button"), credits.OnClickX);
                Above(creditsNavigation.m_ScrollSelectable, creditsNavigation.m_ExitSelectable);
                WayBack(credits.gameObject, creditsNavigation.m_ExitSelectable);
                var parentalLock = Screen<UIParentalLock>();
                parentalLock.asterisks = Enumerable.Range(0, 4).Select(i => new GameObject("asterisk").AddComponent<SVGImporter.SVGImage>()).ToArray();
                // the send-ticket screen's send button sends the support ticket; a TV remote starts on it, below the back button
                var sendTicket = Screen<UISendTicket>();
                var supportTicket = sendTicket.gameObject.AddComponent<SupportTicket>();
                Inspector.Fill(supportTicket);
                var ticketBack = Selectable(Inspector.Child(sendTicket.gameObject, "back button"), sendTicket.OnClickBack);
                Above(ticketBack, Selectable(Inspector.Child(sendTicket.pages[0], "send button"), supportTicket.SendSupportTicket, true));
                WayBack(sendTicket.gameObject, ticketBack);
            });
            Engine.RegisterScene("warning_screens", () =>
            {
                Screen<UIPlatformDisappeared>();
                Screen<UIBatteryLevel>();
                Screen<UIWarningScreensCamera>()._warningScreensCamera.gameObject.AddComponent<ScaleCameraViewportBehaviour>();
            });
            Engine.RegisterScene("game", () => World(false));
            Engine.RegisterScene("game_battles", () => World(true));
            Engine.RegisterScene("beasts", () => new GameObject("BeastHolder").AddComponent<BeastHolder>().beastDefs = data.beasts.ToList());
            Engine.RegisterScene("sound", () =>
            {
                var holder = new GameObject("SoundHolder").AddComponent<SoundHolder>();
                Inspector.Fill(holder);
                holder.config = data.musicConfig;
                Inspector.Fill(holder.config);
                holder.sfxDefs = data.sounds.ToList();
                holder.genericSoundtrackDefs = data.genericSoundtracks;
                holder.regionSoundtrackDefs = data.regionSoundtracks;
                holder.soundtrackDefs = data.soundtracks;
            });
            Engine.RegisterResource("PreConnect", Engine.Prefab("PreConnect", go => { go.AddComponent<RectTransform>(); Inspector.Fill(go.AddComponent<UIPreConnect>()); }));
            Engine.RegisterResource("strings", data.strings);
        }

        /// <summary>The world, with six beast slots a region in three fill priorities; the battles half in battles.</summary>
        static void World(bool battles)
        {
            var world = Inspector.Add<UIWorld>();
            if (battles)
            {
                world.competitive = Screen<UIWorldCompetitive>();
                Screen<SkipCollapseButton>();
            }
            world.game = new GameObject("game");
            world.game.AddComponent<RectTransform>().sizeDelta = new Vector2(UIManager.SCREEN_OUTER_WIDTH, 1000);
            world.game.transform.SetParent(world.transform, false);
            world.airSlots = Slots(world, BeastModel.Element.Air);
            world.landSlots = Slots(world, BeastModel.Element.Land);
            world.seaSlots = Slots(world, BeastModel.Element.Sea);
            Inspector.Fill(world);
            Decorations(world);
            // the world's own effects, the co-op sky's nebula and clouds, and what fits it to the screen
            Inspector.Fill(Inspector.Under<ReflectionManager>(world.game, "reflections"));
            if (!battles)
            {
                Inspector.Fill(Inspector.Under<FadeInOutNebula>(world.game, "nebula"));
                world.parallaxClouds.gameObject.AddComponent<RandomlyFlip>();
            }
            world.pieceName.gameObject.AddComponent<ScaleTextForScreenSize>();
            world.scoreDisplay.gameObject.AddComponent<StickToCorner>().mainCamera = true;
            world.bestiaryStamp.AddComponent<PreserveScale>();
            if (battles)
            {
                // the battles' own UI and the rules reference are part of the world, hidden with it until the game shows it
                foreach (var ui in new Component[] { world.competitive, world.competitive.uiCardArea, world.competitive.uiArtefactScrollSelect, world.competitive.uiCompetitiveSelmevoPrompt })
                    ui.transform.SetParent(world.game.transform, false);
                Inspector.Fill(Inspector.Under<UIRulesReference>(world.game, "rules reference"));
                foreach (var region in GameData.Regions)
                {
                    // each guardian its region's attack
                    var guardian = world.competitive.GetGuardian(region);
                    guardian.region = region;
                    Object.DestroyImmediate(guardian.attack.gameObject);
                    guardian.attack = (UIGuardianAttack)Inspector.Under(typeof(UIGuardianAttack).Assembly.GetType("UIGuardianAttack" + region), guardian.gameObject, "attack");
                    Inspector.Fill(guardian.attack);
                    // a region's collapse tints the world and its guardian's score
                    var gradient = Inspector.Under<UICollapseGradient>(world.game, region + " collapse gradient");
                    gradient.region = region;
                    Inspector.Fill(gradient);
                    var score = Inspector.Under<UICollapseScoreColor>(world.game, region + " score");
                    score._region = region;
                    Inspector.Fill(score);
                }
                if (world.competitive.seaGuardian.attack is UIGuardianAttackSea sea) sea._rawJetMarkerEnd.localPosition = new Vector3(100, 0, 0);
                var lights = Inspector.Under<TurnOnComponentDuringCompetitiveCollapse>(world.game, "collapse lights", typeof(Animator));
                lights.component = lights.GetComponent<Animator>();
                Inspector.Under<LegendaryRequirementsPopupButton>(world.competitive.uiCompetitiveSelmevoPrompt._worldOverlayLegendaryRequirementConfirmation, "turn requirements off", typeof(UnityEngine.UI.Button));
                // one look for each region's cards
                world.competitive.uiCardArea._playerConfigurations = GameData.Regions
                    .Select(region => new UICardArea.PlayerConfiguration
                    {
                        region = region,
                        rockLayers = Enumerable.Range(0, 3).Select(i => Inspector.BlankArt()).ToList(),
                        buttonBackground = Inspector.BlankArt(),
                        cardBackground = Inspector.BlankArt(),
                        currentCardBackground = Inspector.BlankArt(),
                        cardHighlight = Inspector.BlankArt(),
                    }).ToList();
                // the artefact carousel: items scale up to full size at the centre, the snap moves the strip up to a screen's
                // width a second, the spin lasts a second and stands still (the placeholder items all lie at one spot)
                var carousel = (UIArtefactScrollSelect)Inspector.Shared[typeof(UIArtefactScrollSelect)];
                carousel._snapSpeed = UIManager.SCREEN_OUTER_WIDTH;
                carousel._scaleCurve = AnimationCurve.Linear(0, 0, 1, 1);
                carousel._carouselSpeedCurve = AnimationCurve.Linear(0, 0, 1, 1);
                carousel._carouselSpinTime = 1;
                // a pip for each charge of Alberick's Fury
                world.uiBeastPrefab.GetComponent<UIBeast>()._albericksFuryMarkerPrefab._totalPips = (int)GameManager.instance.persistentCardEffectManager.albericksFuryDuration;
            }
        }

        /// <summary>The store demo's overlay: its two video panels, text panels and orb, each with its iris, the videos
        /// and the texture they play into, and the logo's play button.</summary>
        static void StoreDemo(UIStoreDemo demo, GameData data)
        {
            UIStoreDemoIris Iris(Component shown)
            {
                return new UIStoreDemoIris { transform = shown.transform, tweenIn = Tween(), tweenOut = Tween() };
            }
            ManualTween Tween() { return new ManualTween { duration = new BaseDurational.Duration(0.3f, true) }; }
            UIStoreDemo.TextPanel Text(string name)
            {
                var text = Inspector.Under<TMPro.TextMeshProUGUI>(demo.gameObject, name);
                return new UIStoreDemo.TextPanel { panel = text.gameObject, text = text, iris = Iris(text) };
            }
            demo.videoPanels = Enumerable.Range(0, 2).Select(i =>
            {
                var image = Inspector.Under<UnityEngine.UI.RawImage>(demo.gameObject, "video panel " + i);
                return new UIStoreDemo.VideoPanel { panel = image, iris = Iris(image) };
            }).ToArray();
            demo.textPanel = Text("text panel");
            demo.continuePlayingPanel = Text("continue playing panel");
            demo.magnifyingIris = Iris(demo.magnifyingOrb);
            demo.renderTexture = new RenderTexture(UnityEngine.Screen.width, UnityEngine.Screen.height, 0);
            demo.videoData = data.storeDemoVideos;
            demo.btnLogoPlay.AddComponent<SVGImporter.SVGImage>();
            demo.btnLogoPlay.AddComponent<StoreDemoButtonPress>();
        }

        /// <summary>Two decorations a region, moving in as its score passes 1 and 6.</summary>
        static void Decorations(UIWorld world)
        {
            var manager = world.decorationManager;
            System.Collections.Generic.List<DecorationManager.DecorationItem> Items(BeastModel.Element region)
            {
                return new[] { 1, 6 }.Select(start =>
                {
                    var decoration = Inspector.Under<DecorationSimple>(world.game, region + " decoration " + start);
                    decoration.shownPos = new Vector3(400 * ((int)region - 1), 300, 0);
                    decoration.hiddenPos = decoration.shownPos + new Vector3(0, -200, 0);
                    Inspector.Fill(decoration);
                    return new DecorationManager.DecorationItem { decoration = decoration, start = start, span = 5 };
                }).ToList();
            }
            manager.landDecorations = Items(BeastModel.Element.Land);
            manager.airDecorations = Items(BeastModel.Element.Air);
            manager.seaDecorations = Items(BeastModel.Element.Sea);
        }

        static Transform Point(Component owner, string name, float height)
        {
            var point = new GameObject(name).transform;
            point.SetParent(owner.transform.parent, false);
            point.localPosition = new Vector3(0, height, 0);
            return point;
        }

        static System.Collections.Generic.List<UIBeastSlot> Slots(UIWorld world, BeastModel.Element region)
        {
            return Enumerable.Range(0, 6).Select(i =>
            {
                var slot = new GameObject(region + " slot " + i).AddComponent<UIBeastSlot>();
                slot.transform.SetParent(world.transform, false);
                slot.transform.localPosition = new Vector3(400 * ((int)region - 1) + 50 * i, 60 * i - 200, 0);
                slot.region = region;
                slot.fillPriority = (UIBeastSlot.FillPriority)(i / 2);
                return slot;
            }).ToList();
        }

        /// <summary>The main menu's buttons for a TV remote: from each mode's start button up to its mode change, down to its
        /// tutorial, left to the bestiary, right to the settings and on to the shop; the play button presses start.</summary>
        static void MainMenuRemote(UIManager uiManager)
        {
            var splash = uiManager.splash;
            var bestiaryButton = Selectable(splash.GetComponentInChildren<UIBestiaryButtonWithBadge>(true).gameObject, splash.OnPressShowBestiary);
            var settingsButton = Selectable(Inspector.Child(splash.gameObject, "settings button"), splash.OnPressShowAppSettings);
            Beside(settingsButton, Selectable(Inspector.Child(splash.gameObject, "store button"), splash.OnPressShowStore));
            var modes = new[] { (splash._competitiveBackground, splash._competitiveChangeModeButton, splash._competitiveTutorialButton, "competitive"),
                (splash._cooperativeBackground, splash._cooperativeChangeModeButton, splash._cooperativeTutorialButton, "cooperative") };
            foreach (var (background, changeMode, tutorial, mode) in modes)
            {
                background._startButton.name = mode + " start button";
                var start = Selectable(background._startButton.gameObject, splash.OnPressStart, true);
                Above(Selectable(changeMode.gameObject, splash.OnPressChangeMode), start);
                Above(start, Selectable(tutorial.gameObject, splash.OnPressStartTutorial));
                // the selection's highlight, which leans with the remote's input
                Inspector.Under<SelectorMovableImage>(start.gameObject, "selection", typeof(UnityEngine.UI.Image));
                // the bestiary and settings buttons lead back to the co-op start button, the last linked
                Beside(bestiaryButton, start);
                Beside(start, settingsButton);
            }
            var navigation = splash.gameObject.AddComponent<MainMenuUINavigation>();
            navigation.m_UIManager = uiManager;
            navigation.m_StartButton = splash._cooperativeBackground._startButton.GetComponent<UISelectableElement>();
        }

        /// <summary>A button of a screen wired to the handler that the scene's button calls.</summary>
        static Button Wire(GameObject button, UnityAction onClick)
        {
            var wired = button.GetComponent<Button>();
            if (wired == null) wired = button.AddComponent<Button>();
            wired.onClick.AddListener(onClick);
            return wired;
        }

        /// <summary>A wired button that a TV remote selects and presses; the one a screen starts on takes the selection when shown.</summary>
        static UISelectableElement Selectable(GameObject button, UnityAction onClick, bool first = false)
        {
            Wire(button, onClick);
            var element = button.GetComponent<UISelectableElement>();
            if (element == null) element = button.AddComponent<UISelectableElement>();
            element.m_SelectedWhenShown = first;
            return element;
        }

        static void Beside(UISelectableElement left, UISelectableElement right) { left.m_NavRight = right; right.m_NavLeft = left; }

        static void Above(UISelectableElement top, UISelectableElement bottom) { top.m_NavDown = bottom; bottom.m_NavUp = top; }

        /// <summary>The TV remote's way back on a screen: its back (or menu) key presses the screen's back button.</summary>
        static void WayBack(GameObject screen, UISelectableElement backButton) { screen.AddComponent<ControllerReturnToMainMenu>().m_BackButton = backButton; }

        /// <summary>A screen on its own object; the game hides it when it resets.</summary>
        static T Screen<T>() where T : Component
        {
            var screen = (T)Inspector.New(typeof(T));
            Inspector.Fill(screen);
            return screen;
        }
    }
}
