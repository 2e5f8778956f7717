using System;

namespace UnitTest
{
/// <summary>
/// Marks a public method of a TestCase as a unit test.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class UnitTestMethodAttribute : Attribute
{
}
}
