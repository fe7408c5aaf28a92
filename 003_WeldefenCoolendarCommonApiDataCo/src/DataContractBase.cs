using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Weldefen.CoolendarCommonApi.DataContracts.Properties;

namespace Weldefen.CoolendarCommonApi.DataContracts
{
    /// <summary>
    /// Base of every data contract: defaults, normalisation, validation, copying, freezing, value
    /// equality and XML (DataContractSerializer) round trips.
    /// </summary>
    [DataContract]
    public abstract class DataContractBase
    {
        bool isFrozen;

        protected DataContractBase()
        {
        }

        /// <summary>
        /// With <paramref name="createDefault"/> set, the object hierarchy is reset to its default
        /// values through the overridden <see cref="ResetToDefaults"/>.
        /// </summary>
        protected DataContractBase(bool createDefault)
        {
            if (createDefault)
            {
                ResetToDefaults();
            }
        }

        /// <summary>
        /// When overridden in a derived class, resets the object hierarchy to default values. The
        /// base holds no data of its own.
        /// </summary>
        public virtual void ResetToDefaults()
        {
        }

        /// <summary>
        /// When overridden in a derived class, brings the values into their canonical form. The
        /// base holds no data of its own.
        /// </summary>
        public virtual void Normalize()
        {
        }

        /// <summary>
        /// When overridden in a derived class, validates the content and throws on the first
        /// invalid value. The base holds no data of its own.
        /// </summary>
        public virtual void Validate()
        {
        }

        /// <summary>
        /// Imports the base part of another object; derived classes copy their own properties
        /// after calling this.
        /// </summary>
        public void Import(DataContractBase objectToImport)
        {
            if (objectToImport == null)
            {
                throw new ArgumentNullException("objectToImport");
            }

            if (isFrozen)
            {
                throw new InvalidOperationException(Resources.S_CanNotModifyFrozenData);
            }
        }

        /// <summary>
        /// Makes the object read-only; every later <see cref="SetProperty{T}"/> throws.
        /// </summary>
        public void Freeze()
        {
            isFrozen = true;
        }

        protected void SetProperty<T>(ref T field, T value)
        {
            if (isFrozen)
            {
                throw new InvalidOperationException(Resources.S_CanNotModifyFrozenData);
            }

            field = value;
        }

        /// <summary>
        /// Objects of the same concrete type are equal at this level; derived classes add their
        /// own values.
        /// </summary>
        public bool Equals(DataContractBase other)
        {
            return other != null && other.GetType() == GetType();
        }

        /// <summary>
        /// Null-safe value comparison of two objects.
        /// </summary>
        public static bool Equals<T>(T left, T right)
        {
            return object.Equals(left, right);
        }

        /// <summary>
        /// Compares two lists element by element; two nulls are equal, null and a list are not.
        /// </summary>
        public static bool Equals<T>(IList<T> left, IList<T> right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if (left == null || right == null || left.Count != right.Count)
            {
                return false;
            }

            var comparer = EqualityComparer<T>.Default;
            for (var i = 0; i < left.Count; i++)
            {
                if (!comparer.Equals(left[i], right[i]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Serializes this object into XML with <see cref="DataContractSerializer"/>.
        /// </summary>
        public string Serialize()
        {
            var serializer = new DataContractSerializer(GetType());
            using (var stringWriter = new StringWriter())
            {
                using (var xmlWriter = XmlWriter.Create(stringWriter))
                {
                    serializer.WriteObject(xmlWriter, this);
                }

                return stringWriter.ToString();
            }
        }

        /// <summary>
        /// Reads an object written by <see cref="Serialize"/>.
        /// </summary>
        public static T Parse<T>(string value) where T : DataContractBase
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            var serializer = new DataContractSerializer(typeof(T));
            using (var xmlReader = XmlReader.Create(new StringReader(value)))
            {
                return (T)serializer.ReadObject(xmlReader);
            }
        }
    }
}
