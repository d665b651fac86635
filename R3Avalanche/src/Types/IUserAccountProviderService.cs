/*
 * WCF contract for an external account provider, also exposed over web bindings with wrapped
 * message bodies. It validates a login, looks up accounts by id, invites and expels accounts for a
 * server id, and resolves a company name. CanInvite returns whether an invite is allowed and hands
 * back any matching existing account through its out parameter, so a caller can check before it
 * calls Invite.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using R3.Avalanche.Utils;

namespace R3.Avalanche.Types
{
    [ServiceContract]
    public interface IUserAccountProviderService
    {
        ProviderSourceTypes ProviderType { [OperationContract] get; }

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        UserAccountInformation ValidateMembership(string username, VolatileEncryptedString password);
        
        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        Dictionary<string, UserAccountInformation> GetAccountInfoByAccountId(string[] accountIds);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        UserAccountInformation Invite(UserAccountInformation accountInfo, Guid serverId);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        bool CanInvite(UserAccountInformation accountInfo, out UserAccountInformation existingAccountInfo);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        void Expel(UserAccountInformation accountInfo, Guid serverId);

        [OperationContract]
        [WebInvoke(BodyStyle = WebMessageBodyStyle.Wrapped)]
        string GetCompanyName(string companyId);
    }
}
