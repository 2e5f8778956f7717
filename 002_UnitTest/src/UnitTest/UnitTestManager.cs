/*
 * Finds every concrete TestCase subclass in TestCase's assembly by reflection, sorted by full
 * name, and runs each marked public instance method on its own instance through run_step, which
 * turns any exception into a failure. The static s_current_failure is cleared before each test and
 * collects the first failure from either Assert or a caught exception. A test passes only when it
 * stays null through setup, body and shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnitTest
{
/// <summary>
/// Runs every [UnitTestMethod] of every TestCase subclass, logs each failure and a closing count,
/// and hands the names of the failed tests to the callback.
/// </summary>
public static class UnitTestManager
{
    /// <summary>
    /// The first failure message of the running test only; reset to null before each test starts.
    /// </summary>
    private static string s_current_failure = null;

    public static void execute_unit_tests(Action<List<string>> callback)
    {
        List<string> failed = new List<string>();
        int passed = 0;

        IEnumerable<Type> test_types = typeof(TestCase).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(TestCase)) && !t.IsAbstract)
            .OrderBy(t => t.FullName);
        foreach (Type type in test_types)
        {
            IEnumerable<MethodInfo> methods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.IsDefined(typeof(UnitTestMethodAttribute), true))
                .OrderBy(m => m.MetadataToken);
            foreach (MethodInfo method in methods)
            {
                string name = type.Name + "." + method.Name;
                // A new instance per method keeps fields set by one test from reaching the next.
                TestCase test_case = (TestCase)Activator.CreateInstance(type);
                s_current_failure = null;
                run_step(test_case.setup);
                // A failed setup skips the body, but shutdown still runs so teardown happens after
                // a partial setup.
                if (s_current_failure == null)
                {
                    run_step(() => method.Invoke(test_case, null));
                }
                run_step(test_case.shutdown);

                if (s_current_failure == null)
                {
                    ++passed;
                }
                else
                {
                    failed.Add(name);
                    Debug.LogError(string.Format("Unit test failed: {0}: {1}", name, s_current_failure));
                }
            }
        }

        Debug.Log(string.Format("Unit tests: {0} passed, {1} failed", passed, failed.Count));
        if (callback != null)
        {
            callback(failed);
        }
    }

    /// <summary>
    /// Keeps the first failure of the running test; later ones are usually its consequences.
    /// </summary>
    public static void report_failure(string message)
    {
        if (s_current_failure == null)
        {
            s_current_failure = message;
        }
    }

    private static void run_step(Action step)
    {
        try
        {
            step();
        }
        catch (Exception e)
        {
            // MethodInfo.Invoke wraps the test's exception in TargetInvocationException, so
            // unwrapping reports the test's own error. After an Assert failure this report is
            // ignored, since fail already stored its message.
            Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            report_failure(inner.ToString());
        }
    }
}
}
