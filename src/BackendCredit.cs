/*
 * Turns a credit record from the backend into in-game rewards. GiveCredit runs a coroutine that
 * shows the credit's message and waits for OK. It then passes the CreditItems to each CreditItem
 * subclass whose Match accepts them, one at a time, with each Give reporting completion through
 * its callback. Subclasses are found by reflection over all loaded assemblies and created once
 * into a shared cache. Fields left at -1 or null mean nothing of that kind was granted, and
 * credits compare equal by id alone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

[Serializable]
public class BackendCredit
{
    [Serializable]
    public class CreditItems
    {
        /// <summary>
        /// -1 and null are the not-granted defaults that each Match tests against.
        /// </summary>
        public string worldName = null;
        public int levelNumber = -1;
        public string storePack = null;
        public int numberOfStars = -1;
        public int coins = -1;
        public int lives = -1;
        public int infiniteLivesTime = -1;
        public int swap = -1;
        public int destroy = -1;
        public int upgrade = -1;
        public int extraMoves = -1;
    }

    public CreditItems creditItems;
    public string message;
    public int id;

    public void GiveCredit(Action onComplete = null)
    {
        new Task(GiveCreditCoroutine(onComplete), true);
    }

    private IEnumerator GiveCreditCoroutine(Action onComplete)
    {
        // Where is deferred, so Match runs once for Any and again for the loop, both times on the
        // same creditItems.
        IEnumerable<CreditItem> matchingCreditItems = CreditItem.creditItemTypes.Values.Where(t => t.Match(creditItems));

        if (matchingCreditItems.Any())
        {
            bool okPressed = false;
            var dlg = DialogManager.ShowDialog<ScrollableSimpleDialog>();
            dlg.SetMessage(message, SystemLocalizationSettings.main.receiveCreditTitle, SystemLocalizationSettings.main.receiveCreditWithMessagePreamble);
            dlg.AddOption(SystemLocalizationSettings.main.okButton, () => okPressed = true);

            yield return new WaitUntil(() => okPressed);

            // Gives run in sequence: the next one starts only after the previous one calls back,
            // and a Give that never calls back stalls the rest.
            foreach (var c in matchingCreditItems)
            {
                bool gifted = false;
                c.Give(creditItems, () => gifted = true);
                yield return new WaitUntil(() => gifted);
            }
        }
        else
        {
            bool okPressed = false;
            var dlg = DialogManager.ShowDialog<ScrollableSimpleDialog>();
            dlg.SetMessage(message, SystemLocalizationSettings.main.receiveMessageTitle, SystemLocalizationSettings.main.receiveMessagePreamble);
            dlg.AddOption(SystemLocalizationSettings.main.okButton, () => okPressed = true);

            yield return new WaitUntil(() => okPressed);
        }

        if (onComplete != null)
        {
            onComplete();
        }
    }

    /// <summary>
    /// Identity is the id alone, so two credits with the same id count as one in sets and
    /// dictionaries.
    /// </summary>
    public override bool Equals(object obj)
    {
        var other = obj as BackendCredit;
        return other != null && other.id == id;
    }

    public override int GetHashCode()
    {
        return id.GetHashCode();
    }
}

public abstract class CreditItem
{
    public abstract bool Match(BackendCredit.CreditItems creditItems);
    public abstract void Give(BackendCredit.CreditItems creditItems, Action onComplete);

    #region Static Creation

    private static Dictionary<Type, CreditItem> _creditItemTypesCache;

    public static Dictionary<Type, CreditItem> creditItemTypes
    {
        get
        {
            if (_creditItemTypesCache == null)
            {
                // Each concrete CreditItem subclass is instantiated through its parameterless
                // constructor; one without such a constructor makes Activator throw on first
                // access.
                _creditItemTypesCache = AppDomain.CurrentDomain.GetAssemblies()
                    .SelectMany(x => x.GetTypes())
                    .Where(x => !x.IsAbstract && typeof(CreditItem).IsAssignableFrom(x))
                    .ToDictionary(x => x, x => Activator.CreateInstance(x) as CreditItem);
            }

            return _creditItemTypesCache;
        }
    }

    #endregion
}

public class CoinCreditItem : CreditItem
{
    public override bool Match(BackendCredit.CreditItems creditItems)
    {
        return creditItems.coins > 0;
    }

    public override void Give(BackendCredit.CreditItems creditItems, Action onComplete)
    {
        Inventory.instance.GetCurrency(CurrencyType.Premium).Adjust(creditItems.coins, true);

        // The number of collection steps is coins/25 clamped to 5..8: 40 coins gives 5, 150 gives
        // 6 and 500 gives 8.
        int paginationCount = Mathf.Max(5, Mathf.Min(creditItems.coins / 25, 8));
        // Integer division drops the remainder: 42 coins over 5 steps gives 8 per step, and the 2
        // left are settled by ProcessAllDeferred when the dialog completes.
        int perSprite = creditItems.coins / paginationCount;
        GetItemDialog.Show(UISettings.instance.GetSpriteForCurrency(CurrencyType.Premium), creditItems.coins.ToString(), CollectionTargetType.Premium, paginationCount, () =>
        {
            Inventory.instance.GetCurrency(CurrencyType.Premium).ProcessAllDeferred();

            if (onComplete != null)
            {
                onComplete();
            }
        }, () =>
        {
            Inventory.instance.GetCurrency(CurrencyType.Premium).ProcessPartialDeferred(perSprite);
        });
    }
}

public class ExtraMovesCreditItem : CreditItem
{
    public override bool Match(BackendCredit.CreditItems creditItems)
    {
        return creditItems.extraMoves > 0;
    }

    public override void Give(BackendCredit.CreditItems creditItems, Action onComplete)
    {
        // Extra moves get a single dialog showing the count, which calls onComplete when
        // dismissed.
        Inventory.instance.GetCurrency(CurrencyType.ExtraMoves).Adjust(creditItems.extraMoves, false);
        GetItemDialog.Show(UISettings.instance.GetSpriteForCurrency(CurrencyType.ExtraMoves), creditItems.extraMoves, onComplete);
    }
}

public class LevelProgressCreditItem : CreditItem
{
    public override bool Match(BackendCredit.CreditItems creditItems)
    {
        // A levelNumber of -1 names the world's egg level instead of a numbered level.
        return creditItems.numberOfStars > 0 &&
            (creditItems.levelNumber > 0 || creditItems.levelNumber == -1) &&
            !string.IsNullOrEmpty(creditItems.worldName);
    }

    public override void Give(BackendCredit.CreditItems creditItems, Action onComplete)
    {
        // Worlds are matched by name; SingleOrDefault throws if two core worlds share the name.
        var world = Campaign.coreCampaign.worlds.Where(x => x.name == creditItems.worldName).SingleOrDefault();
        // This text is built before the world lookup so that the error dialog can name the level
        // too.
        var levelName = creditItems.levelNumber != -1 ? "Level " + creditItems.levelNumber : "The Egg Level";
        var worldName = creditItems.worldName;
        var levelPhrase = SystemLocalizationSettings.main.creditProgressLevelReference.FormatLocalized(levelName, worldName);

        if (world == null)
        {
            var dlg = DialogManager.ShowDialog<SimpleDialog>();
            dlg.SetMessage(SystemLocalizationSettings.main.creditProgressIssue.FormatLocalized(levelPhrase));
            dlg.AddOption(SystemLocalizationSettings.main.okButton, onComplete);

            return;
        }

        // A number past the world's end picks its last level; in the egg case this value is
        // unused.
        var levelNumber = Mathf.Clamp(creditItems.levelNumber, 1, world.levels.Count);
        var level = creditItems.levelNumber != -1 ? world.levels[levelNumber - 1] : world.eggLevelInfo.level;
        // Stars clamp to 1..3 and become the Difficulty value one lower, so 2 stars gives value 1.
        var difficulty = (Difficulty) Mathf.Clamp(creditItems.numberOfStars, 1, 3) - 1;

        // The range starts one past the player's furthest core level, or at the next world's first
        // level, or at the very first level with no progress. At the last level of the last world
        // it stays on that level.
        var levelWindow = PlayerProgress.instance.furthestLevelInCoreCampaign;
        if (levelWindow == null)
        {
            levelWindow = Campaign.coreCampaign.worlds[0].levels[0];
        }
        else
        {
            levelWindow = levelWindow.nextLevel ?? (levelWindow.world.nextWorld != null ? levelWindow.world.nextWorld.levels[0] : levelWindow);
        }
        IEnumerable<Level> levels;
        try
        {
            // A level already completed is credited alone; otherwise every level from the window
            // up to it is finished.
            if (level.levelState.completedDifficulty != Difficulty.None)
            {
                levels = new Level[] { level }.AsEnumerable();
            }
            else
            {
                levels = Campaign.GetLevelRange(levelWindow.levelReference, level.levelReference);
            }
        }
        catch (InvalidOperationException)
        {
            var dlg = DialogManager.ShowDialog<SimpleDialog>();
            dlg.SetMessage(SystemLocalizationSettings.main.creditProgressIssue.FormatLocalized(levelPhrase));
            dlg.AddOption(SystemLocalizationSettings.main.okButton, onComplete);

            return;
        }

        foreach (var currentLevel in levels)
        {
            currentLevel.world.worldState.Visit();
            // Each level is finished at the credited difficulty with the score stored for that
            // difficulty.
            Main.instance.FinishLevel(currentLevel, difficulty, currentLevel.difficulties[(int) difficulty].score, true, true, false);
        }

        PersistentStore.instance.UpdateTrackedObject(PlayerProgress.instance);

        // Navigates to the world only when it is playable and its access does not require the
        // Other flag; the dialog opens after navigation.
        if (world.isPlayable && (world.accessRequirements & WorldAccessRequirements.Other) != WorldAccessRequirements.Other)
        {
            Main.instance.GoToWorldScreen(world, true, false, () =>
            {
                SimpleDialog.Show(levelPhrase, SystemLocalizationSettings.main.receiveCreditTitle, onComplete);
            });
        }
        else
        {
            SimpleDialog.Show(levelPhrase, SystemLocalizationSettings.main.receiveCreditTitle, onComplete);
        }
    }
}

public class LivesCreditItem : CreditItem
{
    public override bool Match(BackendCredit.CreditItems creditItems)
    {
        return creditItems.infiniteLivesTime > 0 || creditItems.lives > 0;
    }

    public override void Give(BackendCredit.CreditItems creditItems, Action onComplete)
    {
        new Task(GiveCoroutine(creditItems, onComplete), true);
    }

    private IEnumerator GiveCoroutine(BackendCredit.CreditItems creditItems, Action onComplete)
    {
        // Lives come first and infinite lives after, each with its own dialog, and the second
        // starts only once the first is dismissed.
        if (creditItems.lives > 0)
        {
            bool okPressed = false;

            Inventory.instance.GetCurrency(CurrencyType.Lives).Adjust(creditItems.lives, true);

            GetItemDialog.Show(UISettings.instance.GetSpriteForCurrency(CurrencyType.Lives), creditItems.lives.ToString(), CollectionTargetType.Lives, creditItems.lives, () =>
            {
                Inventory.instance.GetCurrency(CurrencyType.Lives).ProcessAllDeferred();
                okPressed = true;
            }, () =>
            {
                // One life is settled per collection step, and the step count equals
                // creditItems.lives.
                Inventory.instance.GetCurrency(CurrencyType.Lives).ProcessPartialDeferred(1);
            });

            yield return new WaitUntil(() => okPressed == true);
        }

        // The infinite-lives time is in minutes.
        if (creditItems.infiniteLivesTime > 0)
        {
            bool okPressed = false;

            ((LifeCurrency)Inventory.instance.GetCurrency(CurrencyType.Lives)).GiveInfiniteLives(TimeSpan.FromMinutes(creditItems.infiniteLivesTime), false);

            GetItemDialog.Show(Main.instance.assetLookup.GetAsset<Sprite>("Heart"), string.Empty, () => okPressed = true);

            yield return new WaitUntil(() => okPressed == true);
        }

        // Unlike BackendCredit's onComplete, this one is invoked without a null check, so callers
        // must pass one.
        onComplete();
    }
}

public class PowerupCreditItem : CreditItem
{
    public override bool Match(BackendCredit.CreditItems creditItems)
    {
        return creditItems.destroy > 0 || creditItems.swap > 0 || creditItems.upgrade > 0;
    }

    public override void Give(BackendCredit.CreditItems creditItems, Action onComplete)
    {
        new Task(GiveCoroutine(creditItems, onComplete), true);
    }

    private IEnumerator GiveCoroutine(BackendCredit.CreditItems creditItems, Action onComplete)
    {
        // Destroy, swap and upgrade are granted in that order, each with its own dialog; amounts
        // of 0 or -1 are skipped.
        if (creditItems.destroy > 0)
        {
            bool okPressed = false;

            Inventory.instance.GetCurrency(CurrencyType.Destroy).Adjust(creditItems.destroy, false);
            GetItemDialog.Show(UISettings.instance.GetSpriteForCurrency(CurrencyType.Destroy), creditItems.destroy, () => okPressed = true);

            yield return new WaitUntil(() => okPressed == true);
        }

        if (creditItems.swap > 0)
        {
            bool okPressed = false;

            Inventory.instance.GetCurrency(CurrencyType.Swap).Adjust(creditItems.swap, false);
            GetItemDialog.Show(UISettings.instance.GetSpriteForCurrency(CurrencyType.Swap), creditItems.swap, () => okPressed = true);

            yield return new WaitUntil(() => okPressed == true);
        }

        if (creditItems.upgrade > 0)
        {
            bool okPressed = false;

            Inventory.instance.GetCurrency(CurrencyType.Upgrade).Adjust(creditItems.upgrade, false);
            GetItemDialog.Show(UISettings.instance.GetSpriteForCurrency(CurrencyType.Upgrade), creditItems.upgrade, () => okPressed = true);

            yield return new WaitUntil(() => okPressed == true);
        }

        onComplete();
    }
}

public class StorePackCreditItem : CreditItem
{
    public override bool Match(BackendCredit.CreditItems creditItems)
    {
        return !String.IsNullOrEmpty(creditItems.storePack);
    }

    public override void Give(BackendCredit.CreditItems creditItems, Action onComplete)
    {
        new Task(GiveCoroutine(creditItems, onComplete), true);
    }

    private IEnumerator GiveCoroutine(BackendCredit.CreditItems creditItems, Action onComplete)
    {
        // SingleOrDefault throws if two packs share the id; no match grants nothing but still
        // calls onComplete.
        var storePack = Main.instance.storeSettings.GetAllStorePacks().Where(x => x.id == creditItems.storePack).SingleOrDefault();

        if (storePack != null)
        {
            // The whole pack is granted at once; the dialogs that follow only show each item in
            // turn.
            storePack.GivePurchase();

            foreach (var item in storePack.storeItems)
            {
                bool okPressed = false;

                GetItemDialog.Show(item, () => okPressed = true);

                yield return new WaitUntil(() => okPressed);
            }
        }

        onComplete();
    }
}
