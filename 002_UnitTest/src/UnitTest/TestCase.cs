namespace UnitTest
{
/// <summary>
/// Base of the in-game unit test classes. UnitTestManager runs each [UnitTestMethod] on a new
/// instance, between its setup and shutdown.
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
