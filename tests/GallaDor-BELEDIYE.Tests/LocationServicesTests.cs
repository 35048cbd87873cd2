/*
 * Each LocationServices query is checked against a local server process that StandIn starts once
 * for the whole test class and kills when the class is done. Each test sends one named parameter,
 * requires an empty Error, and compares the List it gets back with known rows. The server's port
 * goes into an environment variable before any test runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BasarsoftServices.Tests
{
    /// <summary>
    /// Starts the stand-in of Basarsoft's address index on a free loopback port and points BASARSOFT_URL at it
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        readonly Process stub;
        public StandIn()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped at once so the child
            // process can bind to that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The working directory is the test output folder, so the relative Basarsoft.dll path
            // is resolved there.
            var start = new ProcessStartInfo("dotnet", $"Basarsoft.dll --urls http://127.0.0.1:{port}") { WorkingDirectory = AppContext.BaseDirectory };
            // The double underscores map to the configuration key Logging:LogLevel:Default, which
            // keeps the server's console output down to warnings.
            start.Environment["Logging__LogLevel__Default"] = "Warning";
            stub = Process.Start(start);
            Environment.SetEnvironmentVariable("BASARSOFT_URL", $"http://127.0.0.1:{port}");
            // The server is polled with a connection attempt every 100 ms until it accepts one. If
            // the process exits first, the loop ends and the constructor throws instead of leaving
            // the tests waiting.
            while (!stub.HasExited)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Dispose();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The stand-in of Basarsoft's address index did not start");
        }
        public void Dispose()
        {
            // WaitForExit after Kill means the process has really ended before disposal returns.
            stub.Kill();
            stub.WaitForExit();
        }
    }
    public class LocationServicesTests : IClassFixture<StandIn>
    {
        /// <summary>
        /// Wraps the single parameter in the list-of-dictionaries shape the services take. It runs
        /// the query synchronously and returns its List entry.
        /// </summary>
        static List<Dictionary<string, object>> Call(Func<List<Dictionary<string, object>>, Dictionary<string, object>> call, string name, object id)
        {
            var result = call(new List<Dictionary<string, object>> { new Dictionary<string, object> { { name, id } } });
            // A successful call is expected to report an empty Error string, not a missing key.
            Assert.Equal("", result["Error"]);
            return (List<Dictionary<string, object>>)result["List"];
        }
        static IEnumerable<string> IdsAndNames(List<Dictionary<string, object>> list)
        {
            return list.Select(row => row["ID"] + " " + row["NAME"]);
        }
        [Fact]
        public void GetCountryListAsync_GivesAllCountries()
        {
            var list = Call(LocationServices.GetCountryListAsync, "countryId", null);
            Assert.Equal(new[] { "90 Türkiye", "392 Kuzey Kıbrıs Türk Cumhuriyeti" }, IdsAndNames(list));
        }
        [Fact]
        public void GetCitiesAsync_GivesTheCitiesOfTheCountry()
        {
            var list = Call(LocationServices.GetCitiesAsync, "countryId", 90);
            Assert.Equal(new[] { "6 Ankara", "34 İstanbul", "35 İzmir" }, IdsAndNames(list));
        }
        [Fact]
        public void GetDistrictsAsync_GivesTheDistrictsOfTheCity()
        {
            var list = Call(LocationServices.GetDistrictsAsync, "cityId", 6);
            Assert.Equal(new[] { "1231 Çankaya", "1302 Keçiören" }, IdsAndNames(list));
        }
        [Fact]
        public void GetNeighbourhoodsAsync_GivesTheNeighbourhoodsOfTheDistrict()
        {
            var list = Call(LocationServices.GetNeighbourhoodsAsync, "districtId", 1231);
            Assert.Equal(new[] { "40101 Kızılay", "40102 Bahçelievler" }, IdsAndNames(list));
        }
        [Fact]
        public void GetStreetsAsync_GivesStreetAndBuildingWithPointCoordinatesUnderACommaCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // tr-TR uses a comma as its decimal separator. The expected coordinates use dots, so
            // this test passes only if the values come back in a form that does not pick up the
            // current culture.
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            try
            {
                var list = Call(LocationServices.GetStreetsAsync, "neighbourhoodId", 40101);
                Assert.Equal(new[] { "500101 Atatürk Bulvarı, No:121 32.8541 39.9208", "500102 Ziya Gökalp Caddesi, No:34 32.8573 39.9213" },
                    list.Select(row => row["ID"] + " " + row["NAME"] + " " + row["LONGX"] + " " + row["LATY"]));
            }
            finally
            {
                // The original culture is restored even if an assertion fails, so later tests run
                // under it.
                CultureInfo.CurrentCulture = culture;
            }
        }
        [Fact]
        public void GetDoorsAsync_HandsOnTheServicesAnswerAsItCame()
        {
            var list = Call(LocationServices.GetDoorsAsync, "streetId", 500101);
            // The doors query is expected to return exactly one row, whose Result holds the
            // response body as unparsed JSON text.
            Assert.Equal("{\"Results\":[{\"ILCS_ID\":500101,\"KAPINO\":\"119\"},{\"ILCS_ID\":500101,\"KAPINO\":\"121\"},{\"ILCS_ID\":500101,\"KAPINO\":\"123/A\"}]}",
                Assert.Single(list)["Result"]);
        }
        [Fact]
        public void AnIdMatchingNothing_GivesNoErrorAndAnEmptyList()
        {
            // No city with ID 12345 exists in the data, so this expects an empty list while Error
            // stays empty.
            Assert.Empty(Call(LocationServices.GetDistrictsAsync, "cityId", 12345));
        }
    }
}
