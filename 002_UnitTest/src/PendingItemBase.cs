/// <summary>
/// Base for pending server items, holding an ID that only subclasses set.
/// </summary>
public abstract class PendingItemBase {
    public string ID { get; protected set; }

    protected PendingItemBase() {
    }
}
