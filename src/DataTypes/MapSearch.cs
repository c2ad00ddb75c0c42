using System.Collections.Generic;
using DataTypes.Favorites;

namespace DataTypes.MapSearch
{
    /// <summary>
    /// A position on the map.
    /// </summary>
    public class GeoPoint
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    /// <summary>
    /// A place found on the map, with its address on one line.
    /// </summary>
    public class LocationData : FavoriteablePlace
    {
        public string SingleLineAddress { get; set; }
    }

    /// <summary>
    /// A business, with its postal address, phone number and web page.
    /// </summary>
    public class BusinessData : LocationData
    {
        public BusinessData(string country, string city, string postal, string state, string street)
        {
            Country = country;
            City = city;
            Postal = postal;
            State = state;
            Street = street;
        }

        public string Country { get; private set; }
        public string City { get; private set; }
        public string Postal { get; private set; }
        public string State { get; private set; }
        public string Street { get; private set; }
        public List<string> MultiLineAddress { get; set; }
        public string SameAs { get; set; }
        public string Phonenumber { get; set; }
        public string EntityId { get; set; }
    }
}
