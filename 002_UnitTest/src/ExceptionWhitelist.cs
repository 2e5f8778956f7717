using UnityEngine;

/// <summary>
/// Decides whether a logged error or exception message is known noise. Matching is a case-sensitive
/// substring test, so a message only needs to contain the fragment anywhere.
/// </summary>
public static class ExceptionWhitelist
{
    /// <summary>
    /// A null message throws NullReferenceException at the first Contains call. Checks run in
    /// order, and the first match returns true.
    /// </summary>
    public static bool is_whitelisted(string message)
    {
        // This gets triggered when the user clicks on ads, and should not be triggered in regular
        // gameplay at all.
        if (message.Contains("Please start the SDK before"))
            return true;

        // TrackIOSInAppPurchase & TrackGooglePlayPurchase throwing exceptions is a known TapJoy bug
        // See PrimeChallenge-Bugs JIRA entry #497
        if (message.Contains("TrackGooglePlayPurchase"))
            return true;

        // Suppress all Leanplum errors, since these typically happen on application flush and do not
        // affect gameplay at all.
        if (message.Contains("Leanplum Error: java.io.FileNotFoundException"))
            return true;
        // The Leanplum checks are separate fragments, so each wording variant needs its own entry.
        if (message.Contains("Leanplum Error: java.net.UnknownHostException"))
            return true;
        if (message.Contains("Leanplum Error: Couldn't resolve host"))
            return true;
        if (message.Contains("Leanplum Error: No current session found"))
            return true;
        if (message.Contains("failed to connect to www.leanplum.com"))
            return true;

        // This exception tends to occur in the first couple frames of the application before it's
        // actually gained network connectivity. Should not be any cause for alarm.
        if (message.Contains("WWW:get_texture()"))
            return true;

        // This exception appears to be generated somewhere inside the Leanplum plugin. The same
        // exception appears to have been speculatively encountered in CT as well.
        if (message.Contains("ABTestManager.initialize must be called separately, before Metrics is initialized"))
            return true;

        // This is an exception being thrown due to an orphan GameObject cropping up in a pool,
        // due to a race condition at the moment of shutdown, when a pooled object returns to the
        // pool while it is being destroyed. This doesn't affect gameplay at all.
        if (message.Contains("Orphan") && message.Contains("pool"))
            return true;

        // Pertains to server sending events that are non-enum-ish and exceed the size of the char data type.
        if (message.Contains("Value is greater than Char.MaxValue or less than Char.MinValue"))
            return true;

        // Matches any message carrying this tag, whatever text surrounds it.
        if (message.Contains("<RI.Hid>"))
            return true;

        // receiving notifications without name?
        if (message.Contains("A notification is missing a name, will not be processed"))
            return true;

        // This is coming from Google Play. Authentication Service generating errors that the app doesn't appear to need to worry about
        if (message.Contains("GCGooglePlayGamesManager"))
            return true;

        // This is coming from KongregatePlatform plugin for Unity that we don't appear to be using.
        if (message.Contains("50002:ServerError"))
            return true;

        // Facebook stuff coming from the Facebook SDK via Unity. Doesn't appear to be causing any problems.
        if (message.Contains("graph.facebook.com"))
            return true;

        // Something deep in Prime31's code appears to be causing the issue, not Prime Challenge code.
        if (message.Contains("Prime31") && message.Contains("Destroy"))
            return true;

        // This is coming from Tapjoy plugin. Our code passes in the correct non-deprecated function,
        // Tapjoy plugin falls back to this one when it doesn't find it in "Apple Purchase" path as the
        // other function is totally optional, but it still gets the error message although nothing else
        // is logged from it.. It does not affect gameplay at all.
        if (message.Contains("TrackIOSInAppPurchase is not supported on the current platform"))
            return true;

        // This has a known cause (see JIRA entries #92 & #138 )
        if (message.Contains("WorldObjectBase: Missing material"))
            return true;

        // This has a known cause.
        // The exception is pretty harmless, and does not affect gameplay in any way.
        if (message.Contains("CardAbility: Unknown ability type"))
            return true;

        // This has a known cause.
        // The exception is pretty harmless, and does not affect gameplay in any way.
        if (message.Contains("CardAbility: Could not create"))
            return true;

        // This has a known cause (see JIRA entry #109)
        if (message.Contains("CardEffect: Unknown effect type"))
            return true;

        // This has a known cause (see JIRA entry #109)
        if (message.Contains("CardEffect: Could not create"))
            return true;

        // This has a known cause.
        if (message.Contains("Battle: Error processing subevent"))
            return true;

        // This has a known cause.
        if (message.Contains("WorldObjectBase: Missing attach point"))
            return true;

        // This is coming from the DebugManager class... There are two issues: First issue is that the current
        // DebugManager implementation often sends negative numbers in `FrameCount` due to FPS counter being in the red,
        // so the `Text` attribute in the request is malformed and the backend ends up receiving an empty string.
        // The second issue is a bug in the backend where they are throwing an exception (on their part)
        // when they get an empty string value for `Type`.
        if (message.Contains("DebugManager: log: `Automation` type not found"))
            return true;

        // This exception is triggered by entering something unworthy in the nickname change screen.
        // There is no fix planned for this, and it does not affect gameplay at all.
        if (message.Contains("New name failed profanity filter"))
            return true;

        // This is triggered when a socket fails to connect, which is a network error and should be suppressed.
        if (message.Contains("Cannot resolve destination host"))
            return true;

        // Editor-only patterns are checked last and never run in device builds.
        if (Application.isEditor)
            return is_whitelisted_in_editor(message);
        return false;
    }

    /// <summary>
    /// Checked only when Application.isEditor is true. It repeats the ABTestManager check, which
    /// has already matched by the time this runs.
    /// </summary>
    private static bool is_whitelisted_in_editor(string message)
    {
        // This is triggered in the Unity editor whenever Tapjoy is hooked up.
        // It does not affect behavior at all, but logs an error nevertheless.
        if (message.Contains("Tapjoy doesn't support"))
            return true;

        // This is a warning that we see in the editor only not sure if we need to suppress
        if (message.Contains("ABTestManager.initialize must be called separately, before Metrics is initialized"))
            return true;

        if (message.Contains("FacebookANAdapter was missing"))
            return true;

        if (message.Contains("You are using the facebook SDK in the Unity Editor"))
            return true;

        if (message.Contains("It looks like there is a newer version of the prime"))
            return true;

        // This is a printed warning that Facebook uses, that doesn't appear to have any negative consequences.
        if (message.Contains("Request error (error):"))
            return true;

        return false;
    }
}
