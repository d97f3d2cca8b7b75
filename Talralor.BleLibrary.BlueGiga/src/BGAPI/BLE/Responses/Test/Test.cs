/*
 * Declares six internal delegate types, each taking a sender object and one test-related response
 * value. Delegate types with matching signatures still cannot be assigned to one another, so a
 * handler built for one cannot stand in for another.
 */
namespace Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses.Test
{
    using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Responses;

    internal delegate void TestResponseHandler1(object sender, TestResultResponse e);

    internal delegate void TestResponseHandler2(object sender, TestStatusResponse e);

    internal delegate void TestResponseHandler3(object sender, TestStartResponse e);

    internal delegate void TestResponseHandler4(object sender, TestStopResponse e);

    internal delegate void TestResponseHandler5(object sender, TestResetResponse e);

    internal delegate void TestResponseHandler6(object sender, TestDataResponse e);
}
