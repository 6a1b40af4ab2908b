/*
 * SQLite row storing when a given roll of a given advert was last played.
 */
using SQLite;
using System;

namespace ApiModel {
    public class AdvertRolHistory {

        /// <summary>
        /// Both columns use the index name "AdvertId" with orders 1 and 2, which forms one unique
        /// pair index.
        /// </summary>
        [Indexed(Name = "AdvertId", Order = 1, Unique = true)]
        public int AdvertId { get; set; }
        [Indexed(Name = "AdvertId", Order = 2, Unique = true)]
        public int AdvertRolId { get; set; }
        public DateTime LastPlayed { get; set; }
    }
}
