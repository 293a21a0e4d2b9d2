/*
 * Declares a sealed subclass of RepositoryServiceServerMessageSink that adds no members of its
 * own.
 */
using Seco.Common.RemotingTypes;


namespace JaldeMex.RepositoryService.Client
{
    internal sealed class RepositoryServiceMessageSink : RepositoryServiceServerMessageSink
    {
    }
}
