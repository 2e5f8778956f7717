namespace UnitTest
{
/// <summary>
/// Base of the in-game unit test classes. UnitTestManager runs setup before and shutdown after
/// each [UnitTestMethod] of one shared instance.
/// </summary>
public abstract class TestCase
{
    public virtual void setup()
    {
    }

    public virtual void shutdown()
    {
    }
}
}
