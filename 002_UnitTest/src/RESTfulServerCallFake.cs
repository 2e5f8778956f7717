/*
 * Stands in for a real call. send records the prepared call in
 * RESTfulServerCallManager.FakeCallList, and reply removes it and runs the response through the
 * normal base processing.
 */
using System.Collections.Generic;

public class RESTfulServerCallFake : RESTfulServerCallBase
{
	public RESTfulServerCallFake(RESTfulActionType action, Dictionary<string,object> additional_data = null)
		: base(action, additional_data)
	{
	}

	public override void send()
	{
		base.send();
		RESTfulServerCallManager.FakeCallList.Add(this);
	}

	public void reply(Dictionary<string,object> response)
	{
		RESTfulServerCallManager.FakeCallList.Remove(this);
		process_server_response(response);
	}
}
