/*
 * Prints the location hierarchy one level per service call. Each call's single parameter comes
 * from the first row returned by the call before it, so the six calls must run in this order.
 * Print unpacks the List entry of each result, and With turns that list's first ID into the next
 * query's parameter.
 */
using System;
using System.Collections.Generic;
using BasarsoftServices;

namespace LocationExample
{
    class Program
    {
        /// <summary>
        /// Walks down from the first country to the door numbers of its first street, printing each list
        /// </summary>
        static void Main()
        {
            // Countries have no parent, so their query gets an empty parameter list.
            var countries = Print("Countries", LocationServices.GetCountryListAsync(new List<Dictionary<string, object>>()));
            var cities = Print("Cities", LocationServices.GetCitiesAsync(With("countryId", countries)));
            var districts = Print("Districts", LocationServices.GetDistrictsAsync(With("cityId", cities)));
            var neighbourhoods = Print("Neighbourhoods", LocationServices.GetNeighbourhoodsAsync(With("districtId", districts)));
            var streets = Print("Streets", LocationServices.GetStreetsAsync(With("neighbourhoodId", neighbourhoods)));
            Print("Doors", LocationServices.GetDoorsAsync(With("streetId", streets)));
        }
        static List<Dictionary<string, object>> With(string name, List<Dictionary<string, object>> list)
        {
            // Only the first row is used, and an empty list throws here, so Main stops at the
            // first level with no rows. For example, With("cityId", [{ID:6}]) gives [{cityId:6}].
            return new List<Dictionary<string, object>> { new Dictionary<string, object> { { name, list[0]["ID"] } } };
        }
        static List<Dictionary<string, object>> Print(string title, Dictionary<string, object> result)
        {
            var list = (List<Dictionary<string, object>>)result["List"];
            Console.WriteLine(title + ":");
            foreach (var row in list)
            {
                Console.WriteLine("  " + string.Join(", ", row));
            }
            return list;
        }
    }
}
