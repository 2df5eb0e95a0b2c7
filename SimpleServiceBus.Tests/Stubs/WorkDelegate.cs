/*
 * Parameterless delegate returning an object, declared for test stubs.
 */
namespace SimpleServiceBus.Tests.Stubs
{
    internal delegate object WorkDelegate();
}
