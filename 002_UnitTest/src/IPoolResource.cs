/// <summary>
/// A component that ResourceManager pools under the id of the resource it was made from.
/// </summary>
public interface IPoolResource
{
	int PoolResourceInt { get; }
	ResourceID ResourceID { get; set; }

	void return_to_pool();
}
