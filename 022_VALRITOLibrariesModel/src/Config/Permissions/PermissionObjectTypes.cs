/*
 * Lists the kinds of object a permission can refer to and links them through attributes whose
 * arguments name other members of this enum. LogView, MonitorView and each of the nine repository
 * kinds form a group. Each group has a per-object member marked PermissionHasObjectId and
 * PermissionCanHaveGlobal, and a *_Permissions_Global member whose PermissionGlobal points back at
 * it. It also has action members marked PermissionMasterAccess, and PermissionChildren lists
 * actions under the per-object and global members. Numbers follow the per-object value: for
 * LogView = 110, the global member is 110 × 1000 = 110000 and the actions are 110 × 10 plus an
 * index, 1100 to 1104.
 */
namespace VALRITO.Libraries.Model.Config.Permissions
{
    public enum PermissionObjectTypes
    {
        /// <summary>
        /// Permission has no attributes and stands apart from the numbered groups that start at
        /// 100.
        /// </summary>
        Permission = 1,


        /// <summary>
        /// LogViews carries no attributes itself; each of the five LogView actions names it in
        /// PermissionMasterAccess.
        /// </summary>
        LogViews = 100,
        /// <summary>
        /// This PermissionChildren list and the one on LogView are written out separately and hold
        /// the same four actions; LogView_Repair is in neither.
        /// </summary>
        [PermissionGlobal(PermissionObjectTypes.LogView)]
        [PermissionChildren(PermissionObjectTypes.LogView_ViewBody, PermissionObjectTypes.LogView_ViewContext, PermissionObjectTypes.LogView_Resend, PermissionObjectTypes.LogView_ViewTransformedBody)]
        LogView_Permissions_Global = 110000,
        /// <summary>
        /// PermissionCanHaveGlobal here and PermissionGlobal on LogView_Permissions_Global name
        /// each other, so removing or renaming one member breaks the other's attribute at compile
        /// time.
        /// </summary>
        [PermissionCanHaveGlobal(PermissionObjectTypes.LogView_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.LogView_ViewBody, PermissionObjectTypes.LogView_ViewContext, PermissionObjectTypes.LogView_Resend, PermissionObjectTypes.LogView_ViewTransformedBody)]
        [PermissionHasObjectId]
        LogView = 110,
        /// <summary>
        /// Each LogView action points its PermissionMasterAccess at LogViews (100), not at the
        /// per-object LogView (110).
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.LogViews)]
        LogView_ViewBody = 1100,
        [PermissionMasterAccess(PermissionObjectTypes.LogViews)]
        LogView_ViewContext = 1101,
        /// <summary>
        /// LogView_Repair is listed only in this PermissionChildren list, one level below Resend,
        /// rather than directly under LogView or its global member.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.LogViews)]
        [PermissionChildren(PermissionObjectTypes.LogView_Repair)]
        LogView_Resend = 1102,
        [PermissionMasterAccess(PermissionObjectTypes.LogViews)]
        LogView_Repair = 1103,
        [PermissionMasterAccess(PermissionObjectTypes.LogViews)]
        LogView_ViewTransformedBody = 1104,


        /// <summary>
        /// MonitorViews, like LogViews, carries no attributes, but no MonitorView action names it.
        /// </summary>
        MonitorViews = 200,
        [PermissionGlobal(PermissionObjectTypes.MonitorView)]
        [PermissionChildren(PermissionObjectTypes.MonitorView_ExecuteActions, PermissionObjectTypes.MonitorView_ViewHistoricalEvents, PermissionObjectTypes.MonitorView_ViewRepository, PermissionObjectTypes.MonitorView_ViewArticles, PermissionObjectTypes.MonitorView_ViewMetrics)]
        MonitorView_Permissions_Global = 210000,
        /// <summary>
        /// Same global pairing as LogView: 210 and 210000 name each other, and both list the five
        /// actions 2100 to 2104.
        /// </summary>
        [PermissionCanHaveGlobal(PermissionObjectTypes.MonitorView_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.MonitorView_ExecuteActions, PermissionObjectTypes.MonitorView_ViewHistoricalEvents, PermissionObjectTypes.MonitorView_ViewRepository, PermissionObjectTypes.MonitorView_ViewArticles, PermissionObjectTypes.MonitorView_ViewMetrics)]
        [PermissionHasObjectId]
        MonitorView = 210,
        /// <summary>
        /// The MonitorView actions name MonitorView (210), the per-object member, in
        /// PermissionMasterAccess, whereas the LogView actions name the LogViews value (100).
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.MonitorView)]
        MonitorView_ExecuteActions = 2100,
        [PermissionMasterAccess(PermissionObjectTypes.MonitorView)]
        MonitorView_ViewHistoricalEvents = 2101,
        [PermissionMasterAccess(PermissionObjectTypes.MonitorView)]
        MonitorView_ViewRepository = 2102,
        [PermissionMasterAccess(PermissionObjectTypes.MonitorView)]
        MonitorView_ViewArticles = 2103,
        [PermissionMasterAccess(PermissionObjectTypes.MonitorView)]
        MonitorView_ViewMetrics = 2104,

        /// <summary>
        /// Permission object kinds of the two virtual message view types.
        /// </summary>
        VirtualView = 220,
        /// <summary>
        /// VirtualView and VirtualViewFromRuleView carry none of the global, child or master-access
        /// attributes, although 220 and 230 sit in the 200 range beside MonitorView.
        /// </summary>
        VirtualViewFromRuleView = 230,


        /// <summary>
        /// Repository carries no attributes and is the PermissionMasterAccess target of all nine
        /// Repository_* container members below.
        /// </summary>
        Repository = 300,

        /// <summary>
        /// Each repository kind uses the same layout, shown here for integrations: a container at
        /// 310 under Repository and the per-object member ten higher at 320. Its global member is
        /// at 320 × 1000 = 320000. Create and Modify are at 320 × 10 = 3200 and 3201, and both name
        /// the container 310 in PermissionMasterAccess.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.Repository)]
        Repository_Integrations = 310,
        /// <summary>
        /// The global member lists both Create and Modify as children.
        /// </summary>
        [PermissionGlobal(PermissionObjectTypes.Repository_Integration)]
        [PermissionChildren(PermissionObjectTypes.Repository_Integration_Create, PermissionObjectTypes.Repository_Integration_Modify)]
        Repository_Integration_Permissions_Global = 320000,
        /// <summary>
        /// The per-object member lists only Modify; Create appears only in the global member's
        /// list, and the same split holds for every repository kind.
        /// </summary>
        [PermissionCanHaveGlobal(PermissionObjectTypes.Repository_Integration_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.Repository_Integration_Modify)]
        [PermissionHasObjectId]
        Repository_Integration = 320,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Integrations)]
        Repository_Integration_Create = 3200,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Integrations)]
        Repository_Integration_Modify = 3201,

        /// <summary>
        /// Systems repeat the integration layout shifted by 20: 330, 340, 340000, 3400 and 3401.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.Repository)]
        Repository_Systems = 330,
        [PermissionGlobal(PermissionObjectTypes.Repository_System)]
        [PermissionChildren(PermissionObjectTypes.Repository_System_Create, PermissionObjectTypes.Repository_System_Modify)]
        Repository_System_Permissions_Global = 340000,
        [PermissionCanHaveGlobal(PermissionObjectTypes.Repository_System_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.Repository_System_Modify)]
        [PermissionHasObjectId]
        Repository_System = 340,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Systems)]
        Repository_System_Create = 3400,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Systems)]
        Repository_System_Modify = 3401,

        /// <summary>
        /// Services follow at 350, 360, 360000, 3600 and 3601.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.Repository)]
        Repository_Services = 350,
        [PermissionGlobal(PermissionObjectTypes.Repository_Service)]
        [PermissionChildren(PermissionObjectTypes.Repository_Service_Create, PermissionObjectTypes.Repository_Service_Modify)]
        Repository_Service_Permissions_Global = 360000,
        [PermissionCanHaveGlobal(PermissionObjectTypes.Repository_Service_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.Repository_Service_Modify)]
        [PermissionHasObjectId]
        Repository_Service = 360,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Services)]
        Repository_Service_Create = 3600,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Services)]
        Repository_Service_Modify = 3601,

        /// <summary>
        /// Contracts follow at 370, 380, 380000, 3800 and 3801.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.Repository)]
        Repository_Contracts = 370,
        [PermissionGlobal(PermissionObjectTypes.Repository_Contract)]
        [PermissionChildren(PermissionObjectTypes.Repository_Contract_Create, PermissionObjectTypes.Repository_Contract_Modify)]
        Repository_Contract_Permissions_Global = 380000,
        [PermissionCanHaveGlobal(PermissionObjectTypes.Repository_Contract_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.Repository_Contract_Modify)]
        [PermissionHasObjectId]
        Repository_Contract = 380,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Contracts)]
        Repository_Contract_Create = 3800,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Contracts)]
        Repository_Contract_Modify = 3801,

        /// <summary>
        /// Message types follow at 390, 400, 400000, 4000 and 4001.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.Repository)]
        Repository_MessageTypes = 390,
        [PermissionGlobal(PermissionObjectTypes.Repository_MessageType)]
        [PermissionChildren(PermissionObjectTypes.Repository_MessageType_Create, PermissionObjectTypes.Repository_MessageType_Modify)]
        Repository_MessageType_Permissions_Global = 400000,
        [PermissionCanHaveGlobal(PermissionObjectTypes.Repository_MessageType_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.Repository_MessageType_Modify)]
        [PermissionHasObjectId]
        Repository_MessageType = 400,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_MessageTypes)]
        Repository_MessageType_Create = 4000,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_MessageTypes)]
        Repository_MessageType_Modify = 4001,

        /// <summary>
        /// End points follow at 410, 420, 420000, 4200 and 4201.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.Repository)]
        Repository_EndPoints = 410,
        [PermissionGlobal(PermissionObjectTypes.Repository_EndPoint)]
        [PermissionChildren(PermissionObjectTypes.Repository_EndPoint_Create, PermissionObjectTypes.Repository_EndPoint_Modify)]
        Repository_EndPoint_Permissions_Global = 420000,
        [PermissionCanHaveGlobal(PermissionObjectTypes.Repository_EndPoint_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.Repository_EndPoint_Modify)]
        [PermissionHasObjectId]
        Repository_EndPoint = 420,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_EndPoints)]
        Repository_EndPoint_Create = 4200,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_EndPoints)]
        Repository_EndPoint_Modify = 4201,

        /// <summary>
        /// Custom fields follow at 430, 440, 440000, 4400 and 4401.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.Repository)]
        Repository_CustomFields = 430,
        [PermissionGlobal(PermissionObjectTypes.Repository_CustomField)]
        [PermissionChildren(PermissionObjectTypes.Repository_CustomField_Create, PermissionObjectTypes.Repository_CustomField_Modify)]
        Repository_CustomField_Permissions_Global = 440000,
        [PermissionCanHaveGlobal(PermissionObjectTypes.Repository_CustomField_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.Repository_CustomField_Modify)]
        [PermissionHasObjectId]
        Repository_CustomField = 440,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_CustomFields)]
        Repository_CustomField_Create = 4400,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_CustomFields)]
        Repository_CustomField_Modify = 4401,

        /// <summary>
        /// Custom metadata follows at 450, 460, 460000, 4600 and 4601.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.Repository)]
        Repository_CustomMetaDatas = 450,
        [PermissionGlobal(PermissionObjectTypes.Repository_CustomMetaData)]
        [PermissionChildren(PermissionObjectTypes.Repository_CustomMetaData_Create, PermissionObjectTypes.Repository_CustomMetaData_Modify)]
        Repository_CustomMetaData_Permissions_Global = 460000,
        [PermissionCanHaveGlobal(PermissionObjectTypes.Repository_CustomMetaData_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.Repository_CustomMetaData_Modify)]
        [PermissionHasObjectId]
        Repository_CustomMetaData = 460,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_CustomMetaDatas)]
        Repository_CustomMetaData_Create = 4600,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_CustomMetaDatas)]
        Repository_CustomMetaData_Modify = 4601,

        /// <summary>
        /// Articles close the repository kinds; the next values in this layout would be 490, 500,
        /// 500000, 5000 and 5001, none of which is used.
        /// </summary>
        [PermissionMasterAccess(PermissionObjectTypes.Repository)]
        Repository_Articles = 470,
        [PermissionGlobal(PermissionObjectTypes.Repository_Article)]
        [PermissionChildren(PermissionObjectTypes.Repository_Article_Create, PermissionObjectTypes.Repository_Article_Modify)]
        Repository_Article_Permissions_Global = 480000,
        [PermissionCanHaveGlobal(PermissionObjectTypes.Repository_Article_Permissions_Global)]
        [PermissionChildren(PermissionObjectTypes.Repository_Article_Modify)]
        [PermissionHasObjectId]
        Repository_Article = 480,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Articles)]
        Repository_Article_Create = 4800,
        [PermissionMasterAccess(PermissionObjectTypes.Repository_Articles)]
        Repository_Article_Modify = 4801,
    }
}
