/*
 * Holds the details of one drone meetup as built from the constructor's twenty arguments. Only
 * EventId goes through SetField and raises PropertyChanged; every other property is a plain
 * auto-property, so a binding sees later changes to those only if it reads them again. The
 * constructor fills every property except img, which stays null until something assigns it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EventDrones1._4.Model
{
    public class Event : INotifyPropertyChanged
    {
        string _eventId;
        //
        // Summary:
        //     Event that is raised when a property is changed on a component.
        public event PropertyChangedEventHandler PropertyChanged;

        //
        // Summary:
        //     Called whenever a property is changed on this instance.
        //
        // Parameters:
        //   propertyName:
        //     The name of the property that changed.
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so that a handler removed between the null
            // check and the call cannot leave a null delegate to invoke.
            var eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            // When the new value equals the stored one, nothing is assigned, no event fires and
            // false is returned. For example, setting EventId to "7" twice raises PropertyChanged
            // only the first time, because strings compare by content.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        public string EventId
        {
            get
            {
                return _eventId;
            }
            set
            {
                // The boolean from SetField is discarded here, so a caller cannot tell whether the
                // value actually changed.
                SetField(ref _eventId, value, "EventId");
            }
        }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
        public string Address { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int Official { get; set; }
        public string ClubName { get; set; }
        public int UserLimit { get; set; }
        public int DroneLimit { get; set; }
        public int Subscription { get; set; }
        public int Transmitter { get; set; }
        public int Power { get; set; }
        public int WeldingPlatform { get; set; }
        public string DistanceFromHome { get; set; }
        public string Description { get; set; }
        public string Email { get; set; }
        public string Pdf { get; set; }
        public string imageUri { get; set; }
        /// <summary>
        /// The constructor never assigns img; only imageUri receives the image argument.
        /// </summary>
        public ImageSource img { get; set; }
        public bool IsScrolled { get; set; }
        public bool ImSubscribed { get; set; }
        public Event(string eventId, DateTime begin, DateTime end, string address, double latitude, double longitude, int official, string clubName, int userLimit, int droneLimit, int subscription, int transmitter, int power, int weldingPlatform, string distanceFromHome, string description, string email, string pdf, string image, bool imsubscribed)
        {
            // During construction no handler can be subscribed yet, so this assignment raises no
            // notification. A null eventId matches the field's starting null and is not assigned
            // at all.
            this.EventId = eventId;
            this.Begin = begin;
            this.End = end;
            this.Address = address;
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Official = official;
            this.ClubName = clubName;
            this.UserLimit = userLimit;
            this.DroneLimit = droneLimit;
            this.Subscription = subscription;
            this.Transmitter = transmitter;
            this.Power = power;
            this.WeldingPlatform = weldingPlatform;
            this.DistanceFromHome = distanceFromHome;
            this.Description = description;
            this.Email = email;
            this.Pdf = pdf;
            // IsScrolled always starts false, whatever the other arguments are.
            this.IsScrolled = false;
            this.imageUri = image;
            this.ImSubscribed = imsubscribed;
        }
    }
}
