/*
 * Handles a button press by navigating to a configured scene and then announcing the navigation
 * through onNavigationBegin.
 */
using System;
using UnityEngine;

public class ScreenNavigationButton : MonoBehaviour {
    public Action<HatchedScene> onNavigationBegin;

    [SerializeField] HatchedScene _screen;
    [SerializeField] bool _automaticNavigation = true;

    public void HandleOnPressed() {
        // Presses while a load screen is visible are dropped entirely, including the
        // onNavigationBegin event.
        if (Main.instance.isLoadScreenVisible) {
            return;
        }

        // With automatic navigation off, the button only raises onNavigationBegin and leaves
        // navigation to listeners.
        if (_automaticNavigation) {
            switch (_screen) {
                case HatchedScene.Home: {
                        // Home opens at the world of the player's current location.
                        Main.instance.GoToHomeScreen(false, false, PlayerProgress.instance.playerLocation.worldReference.world);
                    }
                    break;
                case HatchedScene.World: {
                        Main.instance.GoToWorldScreen(null, false, false, null);
                    }
                    break;
                case HatchedScene.Game: {
                        Main.instance.GoToGameScreen(PlayerProgress.instance.playerLocation.level.levelState);
                    }
                    break;
                // An unsupported scene logs an error and returns before onNavigationBegin fires.
                default: Debug.LogError("Navigation button scene set to: " + _screen); return;
            }
        }

        if (onNavigationBegin != null) {
            onNavigationBegin(_screen);
        }
    }
}
