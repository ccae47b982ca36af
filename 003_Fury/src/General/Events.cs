/*
 * Delegate signatures for game events: death with its killer, orders, status changes with their
 * source, energy and health changes, trigger entry, and token stack state changes.
 */
using Fury.Behaviors;
using UnityEngine;

namespace Fury.General
{
    public delegate void DUnitDead(Unit unit, Unit killer);

    public delegate void DOrderGiven(Unit unit, OrderTypes order);

    public delegate void DStatusAdded(Unit target, Unit from, Database.Status status);

    public delegate void DStatusRemoved(Unit target, Unit from, Database.Status status);

    public delegate void DEnergyAmountChanged(Unit unit, Database.Energy energy, int change);

    public delegate void DUnitEnterTrigger(Unit unit, Collider other);

    /// <summary>
    /// index picks the byte of the stack's state that went from oldValue to newValue.
    /// </summary>
    public delegate void DTokenStackStateChanged(Stack stack, byte index, byte oldValue, byte newValue);

    public delegate void DHealthAmountChanged(Unit target, Unit changer, Database.ChangeSource source, int change);
}
