using System.CodeDom.Compiler;
using System.Runtime.Serialization;

/// <summary>
/// 'AdvancedSimilarityRule.StateCode'.<br />
/// Status of the Search Rule
/// </summary>
[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum AdvancedSimilarityRuleState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum BookableResourceBookingHeaderState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum BookableResourceBookingState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum BookableResourceCategoryAssnState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum BookableResourceCategoryState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum BookableResourceCharacteristicState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum BookableResourceGroupState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

/// <summary>
/// 'BookableResource.StateCode'.<br />
/// Status of the bookable resource
/// </summary>
[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum BookableResourceState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum BookingStatusState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum CharacteristicState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum DelveActionHubState
{
    [EnumMember()]
    Pending = 0,
    [EnumMember()]
    Completed = 1,
    [EnumMember()]
    Dismiss = 2,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum FeedbackState
{
    [EnumMember()]
    Open = 0,
    [EnumMember()]
    Closed = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum RatingModelState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum RatingValueState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Inactive = 1,
}

[GeneratedCode("CrmSvcUtil", "8.1.0.239")]
[DataContract()]
public enum SyncErrorState
{
    [EnumMember()]
    Active = 0,
    [EnumMember()]
    Resolved = 1,
}
