/*
 * Represents one message posted to an event and identified by Message_id, the only property that
 * raises PropertyChanged. The constructor copies its arguments and builds the Creator label from
 * the first name. ToString returns the message text, so any code that turns a Message into a
 * string shows its content.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace EventDrones1._4.Model
{
    public class Message : INotifyPropertyChanged
    {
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
            var eh = PropertyChanged;
            if (eh != null)
            {
                eh(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Equal values are ignored and return false without raising the event; otherwise the field
        /// is updated and listeners are told which property changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        string _message_id;
        public string Message_id
        {
            get
            {
                return _message_id;
            }
            set
            {
                SetField(ref _message_id, value, "Message_id");
            }
        }
        /// <summary>
        /// Event_id is a plain property, so changing it never notifies listeners.
        /// </summary>
        public string Event_id { get; set; }
        public string Title { get; set; }
        public string MessageContent { get; set; }
        public string CreatorName { get; set; }
        public string CreatorSurname { get; set; }
        public string Creator { get; set; }
        public bool IsVisible { get; set; }

        public Message(string message_id, string event_id, string title, string messageContent, bool isvisible, string name, string surname)
        {
            this.Message_id = message_id;
            this.Event_id = event_id;
            this.Title = title;
            this.MessageContent = messageContent;
            this.IsVisible = isvisible;
            this.CreatorName = name;
            this.CreatorSurname = surname;

            // Creator is computed only here, from the first name alone. For example, "Ana" gives
            // "Ana:" and a null name gives ":". Later changes to CreatorName leave it unchanged.
            Creator = CreatorName + ":";
        }
        public override string ToString()
        {
            // Returns null when MessageContent is null.
            return MessageContent;
        }

    }
}
