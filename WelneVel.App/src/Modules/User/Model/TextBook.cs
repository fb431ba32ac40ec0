/*
 * Holds one textbook record read from JSON, with ids and names for edition, period, subject,
 * textbook, user and volume, and reports changes so bound views can refresh. Each string setter
 * stores a value only when it differs ordinally from the current one, then raises PropertyChanged
 * through OnPropertyChanged. DisplayName is computed rather than stored, so the setters of Id,
 * SubjectName, EditionName and VolumeName also announce DisplayName. The class is marked for
 * binary serialization, and the event field is excluded from it.
 */
using Newtonsoft.Json;

using System;
using System.ComponentModel;

namespace WelneVel.App.Modules.User.Model
{
    /// <summary>
    /// With Serializable, binary serialization copies the backing fields below, while the
    /// NonSerialized attribute on the event's delegate field keeps it out, so a deserialized copy
    /// starts with no subscribers.
    /// </summary>
    [Serializable]
    public class TextBook : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields start as null until they are set. Json.NET fills them through the public
        /// setters because the JsonProperty attributes sit on the properties.
        /// </summary>
        private string createTimeField;

        private string editionIdField;

        private string editionNameField;

        private string idField;

        private string periodIdField;

        private string periodNameField;

        private string subjectIdField;

        private string subjectNameField;

        private string textbookIdField;

        private string textbookNameField;

        private string userIdField;

        private string userNameField;

        private string volumeIdField;

        private string volumeNameField;


        [JsonProperty("createTime")]
        public string CreateTime
        {
            get
            {
                return this.createTimeField;
            }
            set
            {
                // Ordinal comparison is case-sensitive and treats two nulls as equal. Assigning
                // "A" when the field already holds "A" returns here and raises no event, while
                // changing "A" to "a" counts as a change.
                if (string.Equals(this.createTimeField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.createTimeField = value;
                // The notification comes after the field is written, so a handler that reads
                // CreateTime sees the new value.
                this.OnPropertyChanged("CreateTime");
            }
        }

        [JsonProperty("editionId")]
        public string EditionId
        {
            get
            {
                return this.editionIdField;
            }
            set
            {
                if (string.Equals(this.editionIdField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.editionIdField = value;
                this.OnPropertyChanged("EditionId");
            }
        }

        [JsonProperty("editionName")]
        public string EditionName
        {
            get
            {
                return this.editionNameField;
            }
            set
            {
                if (string.Equals(this.editionNameField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.editionNameField = value;
                // DisplayName is announced as well because its getter concatenates EditionName.
                // Without this line, a binding to DisplayName would not be told to reread.
                this.OnPropertyChanged("DisplayName");
                this.OnPropertyChanged("EditionName");
            }
        }

        [JsonProperty("id")]
        public string Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                if (string.Equals(this.idField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.idField = value;
                // Id decides which branch DisplayName takes. Changing it, for example from "5" to
                // "-1", switches the label to the fixed text, so DisplayName must be notified.
                this.OnPropertyChanged("DisplayName");
                this.OnPropertyChanged("Id");
            }
        }

        [JsonProperty("periodId")]
        public string PeriodId
        {
            get
            {
                return this.periodIdField;
            }
            set
            {
                if (string.Equals(this.periodIdField, value, StringComparison.Ordinal))
                {
                    return;
                }

                // The period, subject id, textbook and user fields do not feed DisplayName, so
                // their setters raise only their own name.
                this.periodIdField = value;
                this.OnPropertyChanged("PeriodId");
            }
        }

        [JsonProperty("periodName")]
        public string PeriodName
        {
            get
            {
                return this.periodNameField;
            }
            set
            {
                if (string.Equals(this.periodNameField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.periodNameField = value;
                this.OnPropertyChanged("PeriodName");
            }
        }

        [JsonProperty("subjectId")]
        public string SubjectId
        {
            get
            {
                return this.subjectIdField;
            }
            set
            {
                if (string.Equals(this.subjectIdField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.subjectIdField = value;
                this.OnPropertyChanged("SubjectId");
            }
        }

        [JsonProperty("subjectName")]
        public string SubjectName
        {
            get
            {
                return this.subjectNameField;
            }
            set
            {
                if (string.Equals(this.subjectNameField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.subjectNameField = value;
                // SubjectName leads the concatenation in DisplayName, so it raises DisplayName
                // too.
                this.OnPropertyChanged("DisplayName");
                this.OnPropertyChanged("SubjectName");
            }
        }

        [JsonProperty("textbookId")]
        public string TextbookId
        {
            get
            {
                return this.textbookIdField;
            }
            set
            {
                if (string.Equals(this.textbookIdField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.textbookIdField = value;
                this.OnPropertyChanged("TextbookId");
            }
        }

        [JsonProperty("textbookName")]
        public string TextbookName
        {
            get
            {
                return this.textbookNameField;
            }
            set
            {
                if (string.Equals(this.textbookNameField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.textbookNameField = value;
                this.OnPropertyChanged("TextbookName");
            }
        }

        [JsonProperty("userId")]
        public string UserId
        {
            get
            {
                return this.userIdField;
            }
            set
            {
                if (string.Equals(this.userIdField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.userIdField = value;
                this.OnPropertyChanged("UserId");
            }
        }

        [JsonProperty("userName")]
        public string UserName
        {
            get
            {
                return this.userNameField;
            }
            set
            {
                if (string.Equals(this.userNameField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.userNameField = value;
                this.OnPropertyChanged("UserName");
            }
        }

        [JsonProperty("volumeId")]
        public string VolumeId
        {
            get
            {
                return this.volumeIdField;
            }
            set
            {
                if (string.Equals(this.volumeIdField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.volumeIdField = value;
                this.OnPropertyChanged("VolumeId");
            }
        }

        [JsonProperty("volumeName")]
        public string VolumeName
        {
            get
            {
                return this.volumeNameField;
            }
            set
            {
                if (string.Equals(this.volumeNameField, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.volumeNameField = value;
                // VolumeName is the last part of DisplayName, hence the extra notification.
                this.OnPropertyChanged("DisplayName");
                this.OnPropertyChanged("VolumeName");
            }
        }

        /// <summary>
        /// Computed on each read, with no backing field and no JsonProperty. Json.NET still writes
        /// it as "DisplayName" because it has a public getter, and skips it on reading because
        /// there is no setter.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Any Id other than the string "-1", including null, takes the concatenation
                // branch. String + turns null parts into empty text, so SubjectName "Math",
                // EditionName null and VolumeName "Vol 1" give "MathVol 1", with no separator
                // between parts.
                if (this.Id != "-1")
                {
                    return this.SubjectName + this.EditionName + this.VolumeName;
                }

                // Only an Id exactly equal to "-1" gets this fixed label, whatever the name fields
                // hold.
                return "我的云盘";
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        #region PropertyChanged Notification


        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local means a handler removed on another thread after the
            // null check cannot leave a null to invoke.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                // Each call allocates new event args that carry only the name string, so handlers
                // that filter by name must match these literals, such as "DisplayName".
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
