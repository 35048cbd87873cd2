/*
 * Wraps a remote address-index web service as a chain of lookups: countries, then cities by
 * countryId, districts by cityId, neighbourhoods by districtId, streets by neighbourhoodId and
 * door numbers by streetId. Each public method builds its request address through GetUrl and
 * blocks on the HTTP call. Most methods deserialize the JSON into the matching list class and
 * flatten its Results into dictionaries stored under the "List" key of a result dictionary.
 * GetDoorsAsync instead passes the raw response text through. The methods share no state, and each
 * creates its own HttpClient.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Data;

namespace BasarsoftServices
{
    /// <summary>
    /// Each list class holds the Results array of one response. GetFromJsonAsync fills it, so
    /// property names must match the JSON field names, with case ignored under the web defaults
    /// that method uses.
    /// </summary>
    sealed class CountryList
    {
        public List<Country> Results { get; set; }
    }
    /// <summary>
    /// GetCountryListAsync reads only ULKE_ID and ADI from each entry.
    /// </summary>
    sealed class Country
    {
        public int ULKE_ID { get; set; }
        public string ADI { get; set; }
        public float LONGX { get; set; }
        public float LATY { get; set; }
        public int NUFUS { get; set; }
    }
    sealed class CityList
    {
        public List<City> Results { get; set; }
    }
    /// <summary>
    /// GetCitiesAsync reads only IL_ID and ADI.
    /// </summary>
    sealed class City
    {
        public int IL_ID { get; set; }
        public int ULKE_ID { get; set; }
        public string ADI { get; set; }
        public float LONGX { get; set; }
        public float LATY { get; set; }
        public int NUFUS { get; set; }
        public int UAVTKODU { get; set; }
    }
    sealed class DistrictList
    {
        public List<District> Results { get; set; }
    }
    /// <summary>
    /// GetDistrictsAsync reads only ILCE_ID and ADI.
    /// </summary>
    sealed class District
    {
        public int ILCE_ID { get; set; }
        public string ADI { get; set; }
        public float LONGX { get; set; }
        public float LATY { get; set; }
        public int NUFUS { get; set; }
        public int UAVTKODU { get; set; }
    }
    sealed class NeighborhoodList
    {
        public List<Neighborhood> Results { get; set; }
    }
    /// <summary>
    /// GetNeighbourhoodsAsync reads only MAH_ID and ADI.
    /// </summary>
    sealed class Neighborhood
    {
        public int MAH_ID { get; set; }
        public int IL_ID { get; set; }
        public string ADI { get; set; }
        public string IL_ADI { get; set; }
        public string ILCE_ADI { get; set; }
        public int POSTAKODU { get; set; }
        public float LONGX { get; set; }
        public float LATY { get; set; }
        public int NUFUS { get; set; }
        public int UAVTKODU { get; set; }
    }
    sealed class StreetList
    {
        public List<Street> Results { get; set; }
    }
    /// <summary>
    /// Holds a street's CENT point as decimals, which GetStreetsAsync formats as dot-separated
    /// text.
    /// </summary>
    sealed class Coor
    {
        public decimal LongX { get; set; }
        public decimal LatY { get; set; }
    }
    /// <summary>
    /// GetStreetsAsync reads ILCS_ID, ADI, Bina and CENT from each entry.
    /// </summary>
    sealed class Street
    {
        public int BASAR_ID { get; set; }
        public int TR { get; set; }
        public string ADI { get; set; }
        public string TIPI { get; set; }
        public string ANNAME { get; set; }
        public int FC { get; set; }
        public string RNNAME { get; set; }
        public string ADIU { get; set; }
        public int ILCS_ID { get; set; }
        public int NL { get; set; }
        public int HIZLIMIT { get; set; }
        public int ORTHIZ { get; set; }
        public int CS_ID { get; set; }
        public string Bina { get; set; }
        /// <summary>
        /// GetStreetsAsync dereferences CENT with no null check, so every returned street must
        /// carry it.
        /// </summary>
        public Coor CENT { get; set; }
    }
    public class LocationServices
    {
        /// <summary>
        /// Обеспечивает извлечение списка стран
        /// </summary>
        /// <param name="parameters"></param>
        static public Dictionary<string, object> GetCountryListAsync(List<Dictionary<string, object>> parameters)
        {
            HttpClient client = new HttpClient();
            var result = new Dictionary<string, object>();
            var tables = new List<Dictionary<string, object>>();
            // Nothing in this method changes Error. A failed request or bad JSON surfaces as an
            // exception from .Result, wrapped in an AggregateException, rather than as Error text.
            result["Error"] = "";
            // The parameters argument is not read here; the query tail "&Self=null" is fixed.
            var jsonObject = client.GetFromJsonAsync<CountryList>(GetUrl("sorguULKE", "&Self=null")).Result;
            DataTable dt = new DataTable();
            dt.Clear();
            // Columns added by name only are typed as string, so the int ULKE_ID is stored as
            // text: an ID of 90 reaches the caller as "90".
            dt.Columns.Add("ID");
            dt.Columns.Add("NAME");
            // If the body is JSON null or has no Results field, this dereference throws
            // NullReferenceException.
            foreach (Country item in jsonObject.Results)
            {
                DataRow newRow = dt.NewRow();
                newRow["ID"] = item.ULKE_ID;
                newRow["NAME"] = item.ADI;
                dt.Rows.Add(newRow);
            }
            // Turns each row into a dictionary keyed by column name, such as { "ID": "90", "NAME":
            // ADI }. Rows keep the order the service returned.
            foreach (DataRow row in dt.Rows)
            {
                var oneRow = new Dictionary<string, object>();
                foreach (DataColumn col in dt.Columns)
                {
                    oneRow.Add(col.ColumnName, row[col.ColumnName]);
                }
                tables.Add(oneRow);
            }
            result["List"] = tables;
            return result;
        }
        /// <summary>
        /// Обеспечивает извлечение списка городов по актуальному идентификатору страны
        /// </summary>
        /// <param name="parameters"></param>
        static public Dictionary<string, object> GetCitiesAsync(List<Dictionary<string, object>> parameters)
        {
            HttpClient client = new HttpClient();
            var result = new Dictionary<string, object>();
            var tables = new List<Dictionary<string, object>>();
            result["Error"] = "";
            // Only parameters[0] is read. An empty list throws ArgumentOutOfRangeException, and a
            // missing countryId key throws KeyNotFoundException. The value goes through ToString,
            // so int 34 and string "34" both give "&ID=34".
            var jsonObject = client.GetFromJsonAsync<CityList>(GetUrl("sorguIl", "&ID=" + parameters[0]["countryId"].ToString())).Result;
            DataTable dt = new DataTable();
            dt.Clear();
            dt.Columns.Add("ID");
            dt.Columns.Add("NAME");
            foreach (City item in jsonObject.Results)
            {
                DataRow newRow = dt.NewRow();
                // IL_ID becomes ID, which is the value GetDistrictsAsync expects under cityId.
                newRow["ID"] = item.IL_ID;
                newRow["NAME"] = item.ADI;
                dt.Rows.Add(newRow);
            }
            foreach (DataRow row in dt.Rows)
            {
                var oneRow = new Dictionary<string, object>();
                foreach (DataColumn col in dt.Columns)
                {
                    oneRow.Add(col.ColumnName, row[col.ColumnName]);
                }
                tables.Add(oneRow);
            }
            result["List"] = tables;
            return result;
        }
        /// <summary>
        /// Обеспечивает извлечение списка районов по актуальному идентификатору города
        /// </summary>
        /// <param name="parameters"></param>
        static public Dictionary<string, object> GetDistrictsAsync(List<Dictionary<string, object>> parameters)
        {
            HttpClient client = new HttpClient();
            var result = new Dictionary<string, object>();
            var tables = new List<Dictionary<string, object>>();
            result["Error"] = "";
            // Same rules as GetCitiesAsync, with the key cityId.
            var jsonObject = client.GetFromJsonAsync<DistrictList>(GetUrl("sorguIlce", "&ID=" + parameters[0]["cityId"].ToString())).Result;
            DataTable dt = new DataTable();
            dt.Clear();
            dt.Columns.Add("ID");
            dt.Columns.Add("NAME");
            foreach (District item in jsonObject.Results)
            {
                DataRow newRow = dt.NewRow();
                // ILCE_ID becomes ID, which is the value GetNeighbourhoodsAsync expects under
                // districtId.
                newRow["ID"] = item.ILCE_ID;
                newRow["NAME"] = item.ADI;
                dt.Rows.Add(newRow);
            }
            foreach (DataRow row in dt.Rows)
            {
                var oneRow = new Dictionary<string, object>();
                foreach (DataColumn col in dt.Columns)
                {
                    oneRow.Add(col.ColumnName, row[col.ColumnName]);
                }
                tables.Add(oneRow);
            }
            result["List"] = tables;
            return result;
        }
        /// <summary>
        /// Обеспечивает получение списка микрорайонов по актуальному идентификатору района
        /// </summary>
        /// <param name="parameters"></param>
        static public Dictionary<string, object> GetNeighbourhoodsAsync(List<Dictionary<string, object>> parameters)
        {
            HttpClient client = new HttpClient();
            var result = new Dictionary<string, object>();
            var tables = new List<Dictionary<string, object>>();
            result["Error"] = "";
            // Same rules as GetCitiesAsync, with the key districtId.
            var jsonObject = client.GetFromJsonAsync<NeighborhoodList>(GetUrl("sorguMAH", "&ID=" + parameters[0]["districtId"].ToString())).Result;
            DataTable dt = new DataTable();
            dt.Clear();
            dt.Columns.Add("ID");
            dt.Columns.Add("NAME");
            foreach (Neighborhood item in jsonObject.Results)
            {
                DataRow newRow = dt.NewRow();
                // MAH_ID becomes ID, which is the value GetStreetsAsync expects under
                // neighbourhoodId.
                newRow["ID"] = item.MAH_ID;
                newRow["NAME"] = item.ADI;
                dt.Rows.Add(newRow);
            }
            foreach (DataRow row in dt.Rows)
            {
                var oneRow = new Dictionary<string, object>();
                foreach (DataColumn col in dt.Columns)
                {
                    oneRow.Add(col.ColumnName, row[col.ColumnName]);
                }
                tables.Add(oneRow);
            }
            result["List"] = tables;
            return result;
        }
        /// <summary>
        /// Обеспечивает получение списка улиц по актуальному идентификатору микрорайона
        /// </summary>
        /// <param name="parameters"></param>
        static public Dictionary<string, object> GetStreetsAsync(List<Dictionary<string, object>> parameters)
        {
            HttpClient client = new HttpClient();
            var result = new Dictionary<string, object>();
            var tables = new List<Dictionary<string, object>>();
            result["Error"] = "";
            // The fixed flags Type=1, uk=false and singleSegment=false come before the ID taken
            // from neighbourhoodId.
            var jsonObject = client.GetFromJsonAsync<StreetList>(GetUrl("sorguyollar", "&Type=1&uk=false&singleSegment=false&ID=" + parameters[0]["neighbourhoodId"].ToString())).Result;
            DataTable dt = new DataTable();
            dt.Clear();
            dt.Columns.Add("ID");
            dt.Columns.Add("NAME");
            // The two extra columns give each street dictionary four keys: ID, NAME, LONGX and
            // LATY.
            dt.Columns.Add("LONGX");
            dt.Columns.Add("LATY");
            foreach (Street item in jsonObject.Results)
            {
                DataRow newRow = dt.NewRow();
                // ID comes from ILCS_ID, not from BASAR_ID or CS_ID.
                newRow["ID"] = item.ILCS_ID;
                // With ADI "Ataturk" and Bina "12" the name is "Ataturk, 12". A null Bina
                // concatenates as empty, giving "Ataturk, ".
                newRow["NAME"] = item.ADI + ", " + item.Bina;
                // decimal.ToString follows the current culture, so under a comma-decimal culture
                // 29.0125 prints "29,0125" and the Replace turns it back into "29.0125". The
                // default format adds no group separators, so the result is always a plain
                // dot-decimal number.
                newRow["LONGX"] = item.CENT.LongX.ToString().Replace(",", ".");
                newRow["LATY"] = item.CENT.LatY.ToString().Replace(",", ".");
                dt.Rows.Add(newRow);
            }
            foreach (DataRow row in dt.Rows)
            {
                var oneRow = new Dictionary<string, object>();
                foreach (DataColumn col in dt.Columns)
                {
                    oneRow.Add(col.ColumnName, row[col.ColumnName]);
                }
                tables.Add(oneRow);
            }
            result["List"] = tables;
            return result;
        }
        /// <summary>
        /// Обеспечивает получение номеров дверей по актуальному идентификатору улицы
        /// </summary>
        /// <param name="parameters"></param>
        static public Dictionary<string, object> GetDoorsAsync(List<Dictionary<string, object>> parameters)
        {
            HttpClient client = new HttpClient();
            var result = new Dictionary<string, object>();
            var tables = new List<Dictionary<string, object>>();
            result["Error"] = "";
            // GetStringAsync returns the body unparsed, so callers receive the service's own
            // door-number format as a single string.
            var doors = client.GetStringAsync(GetUrl("sorguKAPINO", "&uk=false&ID=" + parameters[0]["streetId"].ToString())).Result;
            // The list always holds exactly one dictionary whose "Result" key holds that text,
            // however many doors it describes.
            tables.Add(new Dictionary<string, object>()
            {
                { "Result", doors }
            });
            result["List"] = tables;
            return result;
        }
        /// <summary>
        /// Joins the base address, the query type and the account parameters, then appends
        /// paramList verbatim. paramList must therefore start with "&amp;" or be empty.
        /// </summary>
        static string GetUrl(string queryType, string paramList)
        {
            // The environment variable, when set, replaces the built-in base address. It is read
            // on every call, so a change takes effect without a restart.
            string url = Environment.GetEnvironmentVariable("BASARSOFT_URL") ?? "https://bms.basarsoft.com.tr/Service/api/v1/adresIndex";
            string accId = "YOUR_ACCOUNT_ID";
            string appCode = "YOUR_APP_CODE";
            // For queryType "sorguIl" and paramList "&ID=34" this yields
            // base/sorguIl?accId=…&appCode=…&ID=34.
            return $"{url}/{queryType}?accId={accId}&appCode={appCode}{paramList}";
        }
    }
}
