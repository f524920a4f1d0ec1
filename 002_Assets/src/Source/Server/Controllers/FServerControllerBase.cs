/*
 * Base for server controllers: keeps the VallezaClient it is given, requires a Reset, and offers
 * empty hooks for a received player context and delta that subclasses may override.
 */
using System;
using Valleza.Server.Data;

namespace Valleza.Server.Controllers
{
    public abstract class FServerControllerBase
    {
        protected FServerControllerBase(VallezaClient client)
        {
            Client = client;
        }

        public VallezaClient Client { get; protected set; }

        public abstract void Reset();

        public virtual void OnContextReceived(PlayerContext context)
        {
        }

        public virtual void OnDeltaReceived(PlayerDelta delta, Command command)
        {
        }
    }
}
