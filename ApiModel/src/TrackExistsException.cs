using System;

namespace ApiModel
{
    // Исключение, в случае если трек с таким id уже существует
    public class TrackExistsException : Exception
    {
        public Track Track { get; set; }

        public TrackExistsException(Track track) : base(string.Format("Трек уже существует : {0} :{1}", track.Id, track.LocalFileName))
        {
            Track = track;
        }
    }
}
