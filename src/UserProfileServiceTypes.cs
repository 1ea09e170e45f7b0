using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Xml.Serialization;

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void AddColleagueCompletedEventHandler(object sender, AddColleagueCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void AddColleagueWithoutEmailNotificationCompletedEventHandler(object sender, AddColleagueWithoutEmailNotificationCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void AddLeaderCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void AddLinkCompletedEventHandler(object sender, AddLinkCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void AddMembershipCompletedEventHandler(object sender, AddMembershipCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void AddPinnedLinkCompletedEventHandler(object sender, AddPinnedLinkCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void AddSuggestionsCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[System.Serializable]
[GeneratedCode("wsdl", "4.6.81.0")]
[XmlType(Namespace = "http://microsoft.com/webservices/SharePointPortalServer/UserProfileService")]
public enum ChoiceTypes
{
    Off = 0,
    None = 1,
    Open = 2,
    Closed = 3,
}

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void CreateMemberGroupCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void CreateUserProfileByAccountNameCompletedEventHandler(object sender, CreateUserProfileByAccountNameCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetCommonColleaguesCompletedEventHandler(object sender, GetCommonColleaguesCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetCommonManagerCompletedEventHandler(object sender, GetCommonManagerCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetCommonMembershipsCompletedEventHandler(object sender, GetCommonMembershipsCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetInCommonCompletedEventHandler(object sender, GetInCommonCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetLeadersCompletedEventHandler(object sender, GetLeadersCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetProfileSchemaCompletedEventHandler(object sender, GetProfileSchemaCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetProfileSchemaNameByAccountNameCompletedEventHandler(object sender, GetProfileSchemaNameByAccountNameCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetProfileSchemaNamesCompletedEventHandler(object sender, GetProfileSchemaNamesCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetPropertyChoiceListCompletedEventHandler(object sender, GetPropertyChoiceListCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserColleaguesCompletedEventHandler(object sender, GetUserColleaguesCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserLinksCompletedEventHandler(object sender, GetUserLinksCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserMembershipsCompletedEventHandler(object sender, GetUserMembershipsCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserOrganizationsCompletedEventHandler(object sender, GetUserOrganizationsCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserPinnedLinksCompletedEventHandler(object sender, GetUserPinnedLinksCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserProfileByGuidCompletedEventHandler(object sender, GetUserProfileByGuidCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserProfileByIndexCompletedEventHandler(object sender, GetUserProfileByIndexCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserProfileByNameCompletedEventHandler(object sender, GetUserProfileByNameCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserProfileCountCompletedEventHandler(object sender, GetUserProfileCountCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserProfileSchemaCompletedEventHandler(object sender, GetUserProfileSchemaCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void GetUserPropertyByAccountNameCompletedEventHandler(object sender, GetUserPropertyByAccountNameCompletedEventArgs e);

[System.Serializable]
[GeneratedCode("wsdl", "4.6.81.0")]
[XmlType(Namespace = "http://microsoft.com/webservices/SharePointPortalServer/UserProfileService")]
public enum MembershipSource
{
    DistributionList = 0,
    SharePointSite = 1,
    Other = 2,
}

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void ModifyUserPropertyByAccountNameCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[System.Serializable]
[GeneratedCode("wsdl", "4.6.81.0")]
[XmlType(Namespace = "http://microsoft.com/webservices/SharePointPortalServer/UserProfileService")]
public enum Privacy
{
    Public = 0,
    Contacts = 1,
    Organization = 2,
    Manager = 3,
    Private = 4,
    NotSet = 5,
}

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void RemoveAllColleaguesCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void RemoveAllLinksCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void RemoveAllMembershipsCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void RemoveAllPinnedLinksCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void RemoveColleagueCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void RemoveLeaderCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void RemoveLinkCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void RemoveMembershipCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void RemovePinnedLinkCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[System.Serializable]
[GeneratedCode("wsdl", "4.6.81.0")]
[XmlType(Namespace = "http://microsoft.com/webservices/SharePointPortalServer/UserProfileService")]
public enum SuggestionType
{
    Colleague = 0,
    Keyword = 1,
}

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void UpdateColleaguePrivacyCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void UpdateLinkCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void UpdateMembershipPrivacyCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

[GeneratedCode("wsdl", "4.6.81.0")]
public delegate void UpdatePinnedLinkCompletedEventHandler(object sender, AsyncCompletedEventArgs e);

// Event data of the generated completion delegates above; nothing raises them.
public class AddColleagueCompletedEventArgs : System.EventArgs { }
public class AddColleagueWithoutEmailNotificationCompletedEventArgs : System.EventArgs { }
public class AddLinkCompletedEventArgs : System.EventArgs { }
public class AddMembershipCompletedEventArgs : System.EventArgs { }
public class AddPinnedLinkCompletedEventArgs : System.EventArgs { }
public class CreateUserProfileByAccountNameCompletedEventArgs : System.EventArgs { }
public class GetCommonColleaguesCompletedEventArgs : System.EventArgs { }
public class GetCommonManagerCompletedEventArgs : System.EventArgs { }
public class GetCommonMembershipsCompletedEventArgs : System.EventArgs { }
public class GetInCommonCompletedEventArgs : System.EventArgs { }
public class GetLeadersCompletedEventArgs : System.EventArgs { }
public class GetProfileSchemaCompletedEventArgs : System.EventArgs { }
public class GetProfileSchemaNameByAccountNameCompletedEventArgs : System.EventArgs { }
public class GetProfileSchemaNamesCompletedEventArgs : System.EventArgs { }
public class GetPropertyChoiceListCompletedEventArgs : System.EventArgs { }
public class GetUserColleaguesCompletedEventArgs : System.EventArgs { }
public class GetUserLinksCompletedEventArgs : System.EventArgs { }
public class GetUserMembershipsCompletedEventArgs : System.EventArgs { }
public class GetUserOrganizationsCompletedEventArgs : System.EventArgs { }
public class GetUserPinnedLinksCompletedEventArgs : System.EventArgs { }
public class GetUserProfileByGuidCompletedEventArgs : System.EventArgs { }
public class GetUserProfileByIndexCompletedEventArgs : System.EventArgs { }
public class GetUserProfileByNameCompletedEventArgs : System.EventArgs { }
public class GetUserProfileCountCompletedEventArgs : System.EventArgs { }
public class GetUserProfileSchemaCompletedEventArgs : System.EventArgs { }
public class GetUserPropertyByAccountNameCompletedEventArgs : System.EventArgs { }
