using Common.Data.Extensions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace Common.Data.Base
{
    /// <summary>
    /// Entity.
    /// </summary>
    /// <typeparam name="T">Type of entity</typeparam>
    [JsonObject]
    public abstract class Entity<T> : ITransientEntity, INotifyPropertyChanged, IDataErrorInfo, IIsValid, IEditableObject
    {
        /// <summary>
        /// The snapshot taken by BeginEdit and EndEdit and restored by CancelEdit. It starts empty,
        /// so CancelEdit before any BeginEdit clears all stored values.
        /// </summary>
        private Dictionary<string, object> m_backup = new Dictionary<string, object>();

        /// <summary>
        /// The backing store of property values.
        /// </summary>
        private Dictionary<string, object> m_values = new Dictionary<string, object>();

        /// <summary>
        /// This is the combined error messages from all properties marked with the
        /// validation attributes.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Reading each property that carries a validation attribute puts a store-backed
                // one never read or set into the store, so it is validated with the rest. A plain
                // property, such as Id, adds no error here.
                foreach (var property in GetType().GetProperties().Where(x => x.IsDefined(typeof(ValidationAttribute), true)))
                {
                    property.GetValue(this);
                }

                foreach (string propertyName in m_values.Keys)
                {
                    string error = OnValidate(propertyName);
                    if (!string.IsNullOrEmpty(error))
                    {
                        // Each failing property adds its first message on its own line.
                        sb.AppendLine(error);
                    }
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Provides support for validation, this is the error message for a particular property.
        /// </summary>
        /// <param name="propertyName">The name of the property to retrieve the validation error message for.</param>
        /// <returns>The validation error message for the property.</returns>
        string IDataErrorInfo.this[string propertyName]
        {
            // Binding frameworks query this per property. A name that matches no property makes
            // GetValue throw ArgumentException.
            get { return OnValidate(propertyName); }
        }

        /// <summary>
        /// Begins the pending edit.
        /// </summary>
        public void BeginEdit()
        {
            // Copied through DeepCopy so the snapshot shares no references with m_values. Values
            // come back as their JSON forms, so whole numbers return as int.
            m_backup = ExtensionMethods.DeepCopy(m_values);
        }

        /// <summary>
        /// Cancels the pending edit.
        /// </summary>
        public void CancelEdit()
        {
            // Replaces the whole store and raises no PropertyChanged events, so bound views are
            // not told about the rollback.
            m_values = ExtensionMethods.DeepCopy(m_backup);
        }

        /// <summary>
        /// Ends the pending edit.
        /// </summary>
        public void EndEdit()
        {
            // Committing only takes a fresh snapshot, so a later CancelEdit returns to this point.
            m_backup = ExtensionMethods.DeepCopy(m_values);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public bool IsValid
        {
            // Valid when no stored property reports an error. See Error for which properties are
            // checked.
            get { return String.IsNullOrEmpty(((IDataErrorInfo)this).Error); }
        }

        /// <summary>
        /// Occurs when a value of a field changes in this instance.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Get an id for the entity.
        /// </summary>
        [Key]
        public T Id { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is transient entity.
        /// </summary>
        /// <value><c>true</c> if this instance is transient entity; otherwise, <c>false</c>.</value>
        public bool IsTransientEntity
        {
            get { return IsTransientImpl(this); }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        [Timestamp]
        public byte[] Version
        {
            // Version is kept in the backing store, so it takes part in edit snapshots and
            // rollback, while Id is a plain auto-property and does not.
            get { return GetValue(() => Version); }
            set { SetValue(() => Version, value); }
        }

        /// <summary>
        /// Determines whether the specified Object is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="System.Object" /> object to compare to this instance.</param>
        /// <returns><c>true</c> if the specified Object is equal to this instance; otherwise, <c>false</c>.</returns>
        public virtual bool Equals(Entity<T> other)
        {
            // Distinct instances are equal only when both are persisted, their Ids match, and one
            // runtime type is assignable from the other. Two transient instances are equal only by
            // reference.
            return
                other != null &&
                (
                    ReferenceEquals(this, other)
                ||
                (
                    !IsTransientImpl(this) &&
                    !IsTransientImpl(other) &&
                    Equals(Id, other.Id) &&
                    (GetUnproxiedType().IsAssignableFrom(other.GetUnproxiedType()) ||
                     other.GetUnproxiedType().IsAssignableFrom(GetUnproxiedType()))
                ));
        }

        /// <summary>
        /// Determines whether the specified Object is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="object" /> object to compare to this instance.</param>
        /// <returns><c>true</c> if the specified Object is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // Objects that are not an Entity<T> become null and compare unequal.
            return Equals(obj as Entity<T>);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Object" />.</returns>
        public override int GetHashCode()
        {
            // Transient instances hash by reference and persisted ones by Id. Assigning Id while
            // the instance sits in a hashed collection changes its hash code, so set Id before
            // adding it.
            return
                Equals(Id, default(T))
                    ? base.GetHashCode()
                    : Id.GetHashCode();
        }

        /// <summary>
        /// Gets the unproxied type.
        /// </summary>
        /// <returns>Type.</returns>
        private Type GetUnproxiedType()
        {
            return GetType();
        }

        /// <summary>
        /// Sets the value of a property.
        /// </summary>
        /// <typeparam name="TValue">The type of the t value.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">The value to store for the property.</param>
        protected void SetValue<TValue>(string propertyName, TValue value)
        {
            if (String.IsNullOrEmpty(propertyName))
            throw new ArgumentException("Invalid property name", propertyName);

            // Overwrites any earlier value and always raises PropertyChanged, even when the value
            // is unchanged.
            m_values[propertyName] = value;

            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Sets the value of a property.
        /// </summary>
        /// <typeparam name="TValue">The type of the t value.</typeparam>
        /// <param name="propertySelector">The expression selecting the property whose name is used.</param>
        /// <param name="value">The value to store for the property.</param>
        protected void SetValue<TValue>(Expression<Func<TValue>> propertySelector, TValue value)
        {
            // Only the member name of the selector body is used. A body that is not a plain member
            // access throws InvalidOperationException.
            string propertyName = GetPropertyName(propertySelector);
            SetValue(propertyName, value);
        }

        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        /// <typeparam name="TValue">The type of the t value.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The property value.</returns>
        protected TValue GetValue<TValue>(string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName))
                throw new ArgumentException("Invalid property name", propertyName);

            object value;
            if (!m_values.TryGetValue(propertyName, out value))
            {
                // The first read of an unset property stores default(TValue), so afterwards it is
                // in the store and is checked by Error.
                value = default(TValue);
                m_values.Add(propertyName, value);
            }
            // Throws InvalidCastException when the stored value has a different runtime type than
            // TValue.
            return (TValue)value;
        }

        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        /// <typeparam name="TValue">The type of the t value.</typeparam>
        /// <param name="propertySelector">The expression selecting the property to be retrieved.</param>
        /// <returns>The property value.</returns>
        protected TValue GetValue<TValue>(Expression<Func<TValue>> propertySelector)
        {
            string propertyName = GetPropertyName(propertySelector);
            return GetValue<TValue>(propertyName);
        }

        /// <summary>
        /// Called when the value of a property is changed.
        /// </summary>
        /// <param name="propertyName">The Name of the changed field.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Gets the property value and validates the result based on any validation attributes set against the property.
        /// </summary>
        /// <param name="propertyName">The property name to get.</param>
        /// <returns>Any error message or an empty string if no validation attributes are set.</returns>
        protected string OnValidate(string propertyName)
        {
            if (String.IsNullOrEmpty(propertyName))
            throw new ArgumentException("Invalid property name", propertyName);

            string result = string.Empty;

            // Fills a missing entry from the property getter, so validating a property also adds
            // it to the store.
            object value = GetValue(propertyName);

            var results = new List<ValidationResult>(1);
            // MemberName selects which property's attributes apply. The value is checked against
            // those attributes alone.
            var context = new ValidationContext(this, null, null) { MemberName = propertyName };
            bool valid = Validator.TryValidateProperty(value, context, results);

            if (!valid)
            {
                // Only the first failing attribute's message is reported.
                result = results.First().ErrorMessage;
            }

            return result;
        }

        /// <summary>
        /// Checks in debug builds whether the property exists on this instance.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        protected virtual void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string message = "Invalid property name: " + propertyName;
            }
        }

        /// <summary>
        /// Gets the name of the property.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The property name for a given lambda property expression.</returns>
        /// <exception cref="System.InvalidOperationException">The lambda expression does not point directly to a member.</exception>
        private static string GetPropertyName(LambdaExpression expression)
        {
            // A body wrapped in a conversion, as happens when boxing, is not a MemberExpression
            // and is rejected.
            var memberExpression = expression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new InvalidOperationException();
            }
            return memberExpression.Member.Name;
        }

        /// <summary>
        /// Gets the prop.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        private object GetValue(string propertyName)
        {
            if (!m_values.TryGetValue(propertyName, out var value))
            {
                // Missing entries are read from the property's current value and cached; the getter
                // of a store-backed property may have stored it already. A name matching no
                // property throws ArgumentException.
                var property = TypeDescriptor.GetProperties(GetType()).Find(propertyName, false);
                if (property == null)
                {
                    throw new ArgumentException("Invalid property name", propertyName);
                }
                value = property.GetValue(this);

                m_values[propertyName] = value;
            }
            return value;
        }

        /// <summary>
        /// Determines whether the specified Object is transient.
        /// </summary>
        /// <param name="obj">The <see cref="Entity" /> object.</param>
        /// <returns><c>true</c> if Entity is transient; otherwise, <c>false</c>.</returns>
        private static bool IsTransientImpl(Entity<T> obj)
        {
            // Transient while Id still holds default(T), for example 0 for int or null for string.
            return
               obj != null && Equals(obj.Id, default(T));
        }
    }
}
