/*
 * Declares shared types for an in-game debug panel. These are callback delegates for finished
 * actions, bug reports and console updates; enums for tabs and console position; a read-only list
 * interface; and service interfaces for the panel, its trigger, a docked console, a debug camera
 * and PIN entry.
 */
using System;

public delegate void SROptionsPropertyChanged(object sender, string propertyName);

namespace SRDebugger
{
    public delegate void ActionCompleteCallback(bool success);

    public enum ConsoleAlignment
    {
        Top = 0,
        Bottom = 1,
    }

    public enum DefaultTabs
    {
        SystemInformation = 0,
        Options = 1,
        Console = 2,
        Profiler = 3,
        BugReporter = 4,
    }

    /// <summary>
    /// This IReadOnlyList is separate from the System.Collections.Generic one. Code in the
    /// SRDebugger namespace that names IReadOnlyList resolves to this type first.
    /// </summary>
    public interface IReadOnlyList<T> : System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<T>
    {
        int Count { get; }
        T this[int index] { get; }
    }

    public static class VersionInfo
    {
        public const string Version = "1.6.1";
    }

    public delegate void VisibilityChangedDelegate(bool isVisible);
}

namespace SRDebugger.Services
{
    public delegate void BugReportCompleteCallback(bool didSucceed, string errorMessage);
    public delegate void BugReportProgressCallback(float progress);
    public delegate void ConsoleUpdatedEventHandler(IConsoleService console);

    public interface IBugReportService
    {
        /// <summary>
        /// progressCallback defaults to null, so callers may pass only the completion callback.
        /// </summary>
        void SendBugReport(BugReport report, BugReportCompleteCallback completeHandler, BugReportProgressCallback progressCallback = null);
    }

    public interface IDebugCameraService
    {
        UnityEngine.Camera Camera { get; }
    }

    public interface IDebugPanelService
    {
        bool IsLoaded { get; }
        bool IsVisible { get; set; }
        /// <summary>
        /// ActiveTab is nullable, so it can report no tab at all.
        /// </summary>
        DefaultTabs? ActiveTab { get; }
        event Action<IDebugPanelService, bool> VisibilityChanged;
        void Unload();
        void OpenTab(DefaultTabs tab);
    }

    public interface IDebugTriggerService
    {
        bool IsEnabled { get; set; }
        PinAlignment Position { get; set; }
    }

    public interface IDockConsoleService
    {
        bool IsVisible { get; set; }
        bool IsExpanded { get; set; }
        ConsoleAlignment Alignment { get; set; }
    }

    public interface IPinEntryService
    {
        bool IsShowingKeypad { get; }
        /// <summary>
        /// allowCancel defaults to true. The obsolete overload takes the same arguments plus
        /// blockInput.
        /// </summary>
        void ShowPinEntry(System.Collections.Generic.IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool allowCancel = true);
        [Obsolete("blockInput param is deprecated (and ignored), please use overload without it.")]
        void ShowPinEntry(System.Collections.Generic.IList<int> requiredPin, string message, PinEntryCompleteCallback callback, bool blockInput, bool allowCancel);
    }
}
