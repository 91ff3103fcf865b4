/*
 * Defines a connection between a parent and a child meta class within a context, plus a pair type
 * that binds such a connection to a scope. SMScopedConnection extends the scoped-object soft
 * comparison with its relation flag, context, parent and child. ConnectionScopePair reuses that
 * soft comparison for its own equality, so two pairs holding distinct but soft-equal objects count
 * as equal.
 */
using System;
using System.Runtime.Serialization;

namespace CYVIVEX.SmartModelling.Common.Models.ACM
{
    /// <summary>
    /// Couples a connection with a scope; Equals and GetHashCode are overridden so the pair can be
    /// used as a hash key.
    /// </summary>
    public class ConnectionScopePair
    {
        public ConnectionScopePair(SMScopedConnection connection, ISMContextScope scope)
        {
            Connection = connection;
            Scope = scope;
        }

        public SMScopedConnection Connection { get; set; }
        public ISMContextScope Scope { get; set; }

        public override int GetHashCode()
        {
            // Both Connection and Scope must be non-null here, otherwise this throws a
            // NullReferenceException.
            return 3 * Connection.GetHashCode() + 7 * Scope.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is ConnectionScopePair)
            {
                var other = (ConnectionScopePair)obj;
                if (!this.Connection.SoftEquals(other.Connection)) return false;
                // Scope is cast to SMObject, so a scope that is not an SMObject makes Equals throw
                // InvalidCastException instead of returning false.
                if (!((SMObject)this.Scope).SoftEquals((SMObject)other.Scope)) return false;
                return true;
            }
            return false;
        }
    }

    [Serializable]
    [DataContract(IsReference = true)]
    public class SMScopedConnection : SMScopedObject<SMObject>
    {
        SMMetaClass mParent;
        SMMetaClass mChild;
        bool mUsesRelation = false;

        [DataMember]
        public SMContext Context { get; set; }
        [DataMember]
        public bool UsesRelation { get { return mUsesRelation; } set { mUsesRelation = value; } }
        [DataMember]
        public SMMetaClass Parent { get { return mParent; } set { mParent = value; } }
        [DataMember]
        public SMMetaClass Child { get { return mChild; } set { mChild = value; } }

        /// <summary>
        /// Soft compares two SMScopedConnections via their relation flag, context, parent and child
        /// </summary>
        protected override bool InternalSoftEquals(SMObject other)
        {
            // The base comparison runs first, and any difference found there ends the check before
            // the connection's own fields are examined.
            if (!(other is SMScopedConnection) || !base.InternalSoftEquals(other))
            {
                return false;
            }
            var otherConnection = (SMScopedConnection)other;
            if (this.UsesRelation != otherConnection.UsesRelation)
            {
                return false;
            }
            // Context, Parent and Child each follow the same rule: both null counts as equal, only
            // this side null counts as different, and otherwise the member's own SoftEquals
            // decides.
            if (this.Context == null)
            {
                if (otherConnection.Context != null)
                {
                    return false;
                }
            }
            else
            {
                if (!this.Context.SoftEquals(otherConnection.Context))
                {
                    return false;
                }
            }
            if (this.Parent == null)
            {
                if (otherConnection.Parent != null)
                {
                    return false;
                }
            }
            else
            {
                if (!this.Parent.SoftEquals(otherConnection.Parent))
                {
                    return false;
                }
            }
            if (this.Child == null)
            {
                if (otherConnection.Child != null)
                {
                    return false;
                }
            }
            else
            {
                if (!this.Child.SoftEquals(otherConnection.Child))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
