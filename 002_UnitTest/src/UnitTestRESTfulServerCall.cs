/*
 * Tests RESTfulServerCallManager in fake mode, where each send returns a RESTfulServerCallFake
 * that the test completes by calling reply by hand. The tests feed canned success or failure JSON
 * parsed with MiniJsonExtensions. They check the call's response fields and how the manager's
 * FakeCallList and FailedCallList change. Each test first asserts the lists it uses are empty, so
 * it depends on setup and shutdown resetting the manager. test_send_blocking shows that a
 * data-modifying call holds back later calls until it is answered.
 */
using System.Collections.Generic;

using UnitTest;

#pragma warning disable 219



public class UnitTestRESTfulServerCall : TestCase {
    private const RESTfulActionType MODIFYING_CALL = RESTfulActionType.AccountInitGameData;
    private const RESTfulActionType READ_ONLY_CALL = RESTfulActionType.AccountGetCountries;
    /// <summary>
    /// The failure reply has code 1 and errorstr "Error". test_send_failure expects them to map to
    /// ServerError and to the response error message.
    /// </summary>
    private const string RESPONSE_FAILURE_JSON = "{\n    \"success\": false,\n    \"code\": 1,\n    \"errorstr\": \"Error\"\n  }";
    private const string RESPONSE_SUCCESS_JSON = "{\n    \"success\": true,\n    \"data\": {\n      \"test_reply\": \"test\"\n    }\n  }";

    private RESTfulServerCallBase m_last_server_call;

    public UnitTestRESTfulServerCall() {
    }

    /// <summary>
    /// Passing true is what makes send return fake calls; each test asserts the cast to
    /// RESTfulServerCallFake is not null.
    /// </summary>
    public override void setup() {
        RESTfulServerCallManager.setup(true);
    }

    public override void shutdown() {
        RESTfulServerCallManager.shutdown();
    }

    [UnitTestMethod]
    public void test_send() {
        // Resets.
        Assert.isEqual(0, RESTfulServerCallManager.FakeCallList.Count);
        Assert.isEqual(0, RESTfulServerCallManager.FailedCallList.Count);

        // On send.
        var send_data = new Dictionary<string, object>();
        send_data["test_key"] = "test_value";
        var server_call = RESTfulServerCallManager.send(RESTfulActionType.AccountGetCountries, send_data, on_server_call_listener) as RESTfulServerCallFake;
        Assert.isNotNull(server_call);
        Assert.isFalse(server_call.ModifiesData);
        Assert.isEqual(1, RESTfulServerCallManager.FakeCallList.Count);
        Assert.isTrue(RESTfulServerCallManager.FakeCallList.Contains(server_call));
        Assert.isEqual((int)RESTfulActionType.AccountGetCountries, (int)server_call.ActionType);
        Assert.isTrue(server_call.Data.ContainsKey("test_key"));
        Assert.isEqual("test_value", server_call.Data["test_key"]);
        Assert.isNull(server_call.ResponseData);
        Assert.isNull(server_call.ServerTime);


        // On reply.
        var server_reply = MiniJsonExtensions.dictionary_from_json(RESPONSE_SUCCESS_JSON);
        server_call.reply(server_reply);

        Assert.isEqual(server_call, m_last_server_call);
        Assert.isEqual((int)RESTfulResponseCode.OK, (int)server_call.ResponseErrorCode);
        Assert.isTrue(string.IsNullOrEmpty(server_call.ResponseErrorMessage));
        Assert.isTrue(RESTfulServerCallManager.validate_response(server_call));
        Assert.isEqual(0, RESTfulServerCallManager.FakeCallList.Count);
        Assert.isEqual(0, RESTfulServerCallManager.FailedCallList.Count);

        Assert.isNotNull(server_call.ResponseData);
        Assert.isTrue(server_call.ResponseData.ContainsKey("test_reply"));
        Assert.isEqual("test", server_call.ResponseData["test_reply"] as string);
    }

    [UnitTestMethod]
    public void test_send_failure() {
        // Resets.
        Assert.isEqual(0, RESTfulServerCallManager.FailedCallList.Count);

        // On send.
        var server_call = RESTfulServerCallManager.send(RESTfulActionType.AccountGetCountries) as RESTfulServerCallFake;
        Assert.isNotNull(server_call);

        // On failed reply.
        var server_reply = MiniJsonExtensions.dictionary_from_json(RESPONSE_FAILURE_JSON);
        server_call.reply(server_reply);

        Assert.isEqual((int)RESTfulResponseCode.ServerError, (int)server_call.ResponseErrorCode);
        Assert.isEqual("Error", server_call.ResponseErrorMessage);
        Assert.isFalse(RESTfulServerCallManager.validate_response(server_call));
        Assert.isEqual(1, RESTfulServerCallManager.FailedCallList.Count);

        // On failure resend.
        RESTfulServerCallManager.flush_failed_calls();
        Assert.isEqual(0, RESTfulServerCallManager.FailedCallList.Count);

        server_call = RESTfulServerCallManager.send(RESTfulActionType.AccountGetCountries) as RESTfulServerCallFake;
        server_reply = MiniJsonExtensions.dictionary_from_json(RESPONSE_SUCCESS_JSON);
        server_call.reply(server_reply);
        Assert.isFalse(RESTfulServerCallManager.validate_response(server_call, "missing_key"));
        Assert.isEqual(1, RESTfulServerCallManager.FailedCallList.Count);
    }

    [UnitTestMethod]
    public void test_send_multiple() {
        // Send two packets, one by one.
        Assert.isEqual(0, RESTfulServerCallManager.FakeCallList.Count);
        var server_call = RESTfulServerCallManager.send(RESTfulActionType.AccountGetCountries) as RESTfulServerCallFake;
        var server_call2 = RESTfulServerCallManager.send(RESTfulActionType.AccountGetCountries) as RESTfulServerCallFake;
        Assert.isEqual(2, RESTfulServerCallManager.FakeCallList.Count);

        // First reply.
        var server_reply = MiniJsonExtensions.dictionary_from_json(RESPONSE_SUCCESS_JSON);
        server_call.reply(server_reply);

        Assert.isEqual(1, RESTfulServerCallManager.FakeCallList.Count);
        Assert.isFalse(RESTfulServerCallManager.FakeCallList.Contains(server_call));
        Assert.isTrue(RESTfulServerCallManager.FakeCallList.Contains(server_call2));

        // Second reply.
        server_call2.reply(server_reply);

        Assert.isEqual(0, RESTfulServerCallManager.FakeCallList.Count);
        Assert.isFalse(RESTfulServerCallManager.FakeCallList.Contains(server_call2));
    }

    [UnitTestMethod]
    public void test_send_blocking() {
        Assert.isEqual(0, RESTfulServerCallManager.FakeCallList.Count);

        var server_call = RESTfulServerCallManager.send(RESTfulActionType.AccountInitGameData) as RESTfulServerCallFake;
        Assert.isTrue(server_call.ModifiesData);
        Assert.isEqual(1, RESTfulServerCallManager.FakeCallList.Count);
        var server_call2 = RESTfulServerCallManager.send(RESTfulActionType.AccountGetCountries) as RESTfulServerCallFake;
        var server_call3 = RESTfulServerCallManager.send(RESTfulActionType.AccountGetCountries) as RESTfulServerCallFake;
        Assert.isEqual(1, RESTfulServerCallManager.FakeCallList.Count);
        Assert.isTrue(RESTfulServerCallManager.FakeCallList.Contains(server_call));

        var server_reply = MiniJsonExtensions.dictionary_from_json(RESPONSE_SUCCESS_JSON);
        server_call.reply(server_reply);

        Assert.isEqual(2, RESTfulServerCallManager.FakeCallList.Count);
        Assert.isTrue(RESTfulServerCallManager.FakeCallList.Contains(server_call2));
        Assert.isTrue(RESTfulServerCallManager.FakeCallList.Contains(server_call3));
    }

    /// <summary>
    /// Stores the finished call so that test_send can check the listener received that same call.
    /// </summary>
    private void on_server_call_listener(object obj) {
        Assert.isTrue(obj is RESTfulServerCallBase);
        m_last_server_call = obj as RESTfulServerCallBase;
    }
}
