/*
 * Holds a fixed snapshot of the signed-in user's key, id, name and admin flag, plus the service
 * address. Authorizer checks and sign-in tags read it.
 */
using System;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2Api.Client
{
    /// <summary>
    /// The signed-in user and the address of the service that answered.
    /// </summary>
    public class Identity
    {
        public Identity(User user, Uri serviceUri)
        {
            if (user == null) throw new ArgumentNullException("user");
            if (serviceUri == null) throw new ArgumentNullException("serviceUri");

            // The User values are copied here, so later edits to that User object do not show in
            // this Identity.
            Key = user.Key;
            Id = user.Id;
            Name = user.Name;
            IsAdmin = user.IsAdmin;
            ServiceUri = serviceUri;
        }

        public int Key { get; private set; }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public bool IsAdmin { get; private set; }

        public Uri ServiceUri { get; private set; }
    }
}
