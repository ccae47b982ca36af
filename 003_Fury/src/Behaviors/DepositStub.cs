/*
 * A deposit identified by an integer that forwards token-stack creation, removal and state changes
 * to the Manager singleton, passing its own Identifier and Manager.Empty with each call. Null
 * token or stack arguments return without calling the Manager, and GetHashCode returns the
 * Identifier.
 */
using UnityEngine;

namespace Fury.Behaviors
{
    internal class DepositStub : IDeposit
    {
        public int Identifier { get; private set; }
        public Database.Deposit Properties { get; private set; }

        internal DepositStub(int identifier, Database.Deposit properties)
        {
            Identifier = identifier;
            Properties = properties;
        }

        void IDeposit.CreateTokenStack(Database.Token token, byte[] state)
        {
            if (token == null)
            {
                return;
            }

            // The post-increment passes the current NewBodyID and then advances it, so consecutive
            // calls here pass different ids.
            Manager.Instance.CreateStack(Manager.Instance.NewBodyID++, Identifier, token, state, Manager.Empty);
        }

        void IDeposit.RemoveTokenStack(Stack stack)
        {
            if (stack == null)
            {
                return;
            }

            Manager.Instance.RemoveStack(Identifier, stack.Identifier, Manager.Empty);
        }

        void IDeposit.ModifyTokenStackState(Stack stack, byte index, byte val)
        {
            if (stack == null)
            {
                return;
            }

            Manager.Instance.ModifyStackState(Identifier, stack.Identifier, index, val, Manager.Empty);
        }

        public override int GetHashCode()
        {
            return Identifier;
        }
    }
}
