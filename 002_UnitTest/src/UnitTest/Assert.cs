/*
 * Each check formats a short message on mismatch and passes it to fail, which appends the current
 * stack trace so the log shows where the check was made.
 */
using System;
using System.Collections.Generic;

namespace UnitTest
{
/// <summary>
/// A failed assertion is reported to UnitTestManager, then ends the running test method.
/// </summary>
public static class Assert
{
    public static void isTrue(bool condition)
    {
        if (!condition)
        {
            fail("expected true, got false");
        }
    }

    public static void isFalse(bool condition)
    {
        if (condition)
        {
            fail("expected false, got true");
        }
    }

    public static void isEqual<T>(T expected, T actual)
    {
        if (!EqualityComparer<T>.Default.Equals(expected, actual))
        {
            fail(string.Format("expected <{0}>, got <{1}>", expected, actual));
        }
    }

    public static void isNull(object value)
    {
        // value.Equals(null) also counts a destroyed Unity object as null, because
        // UnityEngine.Object overrides Equals that way; any other object is null only by
        // reference.
        if (value != null && !value.Equals(null))
        {
            fail(string.Format("expected null, got <{0}>", value));
        }
    }

    public static void isNotNull(object value)
    {
        if (value == null || value.Equals(null))
        {
            fail("expected not null, got null");
        }
    }

    private static void fail(string message)
    {
        message = message + Environment.NewLine + Environment.StackTrace;
        UnitTestManager.report_failure(message);
        // run_step catches this throw, but report_failure keeps only the first message, so the one
        // with the stack trace is what gets logged.
        throw new Exception(message);
    }
}
}
