/*
 * Empty Definition subclass that Weapon and Status derive from; ModifyHealth takes it as its
 * source.
 */
namespace Fury.Database
{
    public class ChangeSource : Definition
    {
    }
}
