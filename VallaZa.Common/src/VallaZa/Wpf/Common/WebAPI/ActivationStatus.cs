/*
 * Activation reply outcomes, numbered from 1, so zero matches neither member.
 */
namespace VallaZa.Wpf.Common.WebAPI
{
    public enum ActivationStatus
    {
        Valid = 1,
        Invalid = 2
    }
}
