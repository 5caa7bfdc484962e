/*
 * Wraps a GUIDValue as the identity of a model. It offers factories for a new random identity, a
 * fixed identity for older models, and a shared invalid identity built on the empty GUID. Equals,
 * the == operators and the hash all reduce to the wrapped GUIDValue. Ordering uses
 * GUIDValue.CompareTo, which compares the GUID's byte arrays rather than following Guid's own
 * ordering. isValid is true only when the wrapped GUID is not Guid.Empty.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.XPath;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// The basic GUID-based identifier that will identify each model; stored in the model
    /// and used when opening a model file.
    /// </summary>
    [DataContract(Namespace = ModelConst.mDataContractNamespace)]
    public class ModelIdentity : IComparable<ModelIdentity>
    {
        /// <summary>
        /// Starts with the invalid GUID, so isValid stays false until an identity is supplied
        /// through another constructor.
        /// </summary>
        public ModelIdentity()
        {
          mIdentityGUID = GUIDValue.Invalid;
        }

        public ModelIdentity(GUIDValue identityGUID)
        {
          mIdentityGUID = identityGUID;
        }
        
        /// <summary>
        /// Copies the struct value from the other identity. A null otherIdentity throws
        /// NullReferenceException.
        /// </summary>
        public ModelIdentity(ModelIdentity otherIdentity)
        {
          mIdentityGUID = otherIdentity.mIdentityGUID;
        }

        public GUIDValue IdentityGUID
        {
          get { return mIdentityGUID; }
        }

        public bool isValid()
        {
          return mIdentityGUID.isValid();
        }

        public static ModelIdentity IdentityForModelsPre2013
        {
            get
            {
                // The fixed string is parsed on every access, so each call returns a new object
                // that is still equal to all the others.
                const string identity = "FACE1111-2012-2012-2012-201220122012";
                var iden = new Guid(identity);
                return new ModelIdentity(new GUIDValue(iden));
            }
        }

        public static ModelIdentity NewModelIdentity
        {
            get
            {
                // Each access draws a new random GUID, so two reads give identities that differ.
                return new ModelIdentity(new GUIDValue(Guid.NewGuid()));
            }
        }

        /// <summary>
        /// Unlike the two factories above, this returns the same shared object on every read.
        /// </summary>
        public static ModelIdentity InvalidModelIdentity
        {
            get { return sInvalidModelIdentity; }
        }

        /// <summary>
        /// Implemented comparison operator for ModelIdentity.
        /// </summary>
        /// <param name="otherModelIdentity">Other ModelIdentity to compare.</param>
        /// <returns>Comparison result.</returns>
        public int CompareTo(ModelIdentity otherModelIdentity)
        {
            if (otherModelIdentity == null) return 1;
            return mIdentityGUID.CompareTo(otherModelIdentity.mIdentityGUID);
        }

        /// <summary>
        /// ReferenceEquals covers both-null and same-instance. The casts to object keep the null
        /// checks from calling this operator again.
        /// </summary>
        public static bool operator ==(ModelIdentity modelIdentity1, ModelIdentity modelIdentity2)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(modelIdentity1, modelIdentity2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)modelIdentity1 == null) || ((object)modelIdentity2 == null))
            {
                return false;
            }

            // Return true if the fields match:
            return modelIdentity1.mIdentityGUID.Equals(modelIdentity2.mIdentityGUID);
        }

        public static bool operator !=(ModelIdentity modelIdentity1, ModelIdentity modelIdentity2)
        {
            return !(modelIdentity1 == modelIdentity2);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ModelIdentity;
            return other != null && mIdentityGUID.Equals(other.mIdentityGUID);
        }

        public override int GetHashCode()
        {
          return mIdentityGUID.GetHashCode();
        }

        public override string ToString()
        {
          return String.Format("ModelIdentity({0})", mIdentityGUID.ToString());
        }

        [DataMember(Name = "IdentityGUID")]
        private GUIDValue mIdentityGUID;

        /// <summary>
        /// Built from GUIDValue.Invalid, which wraps Guid.Empty, so isValid on it returns false.
        /// </summary>
        private static ModelIdentity sInvalidModelIdentity = new ModelIdentity(GUIDValue.Invalid);
    }
}
