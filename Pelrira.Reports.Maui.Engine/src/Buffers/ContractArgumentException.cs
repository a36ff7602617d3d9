/*
 * Internal ArgumentException subclass that carries only a message, with no parameter name.
 */
namespace Buffers;

internal sealed class ContractArgumentException : ArgumentException
{
    public ContractArgumentException(string message) : base(message) { }
}
