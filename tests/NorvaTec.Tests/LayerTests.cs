/*
 * Checks two service layers without the UI: what the HTTP client gives when the API cannot be
 * reached, and the hospital store's shipped data.
 */
using NorvaTec.Services;

namespace NorvaTec.Tests;

public class LayerTests : PlatformTest
{
    [Fact]
    public async Task HttpClientGivesNullWhenTheApiDoesNotAnswer()
    {
        // A loopback port the test server does not use, so both the GET and the POST fail and must
        // come back as null.
        Preferences.Default.Set(HTTPClientService.APIUrlKey, "http://127.0.0.1:9");
        var http = new HTTPClientService(new SecureStorageService());

        Assert.Null(await http.GetContentFromURL("/surveys"));
        Assert.Null(await http.PostContentToURL("/auth", "{}"));
    }

    [Fact]
    public void StoresServeTheShippedDataBeforeTheServer()
    {
        var storage = new SecureStorageService();
        var hospitals = new HospitalPersistentDataStore(new HTTPClientService(storage), storage);

        Assert.Equal(2, hospitals.GetHospitals().Count);
        Assert.Equal("Hospital General Norvatec", hospitals.GetHospitalWithId("hgn").Name);
        Assert.Null(hospitals.GetHospitalWithId("none"));
    }
}
