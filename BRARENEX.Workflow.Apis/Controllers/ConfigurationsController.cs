using Google.Authenticator;
using BRARENEX.Common.Helpers;
using BRARENEX.Common.Logging;
using BRARENEX.Workflow.Apis.Attributes.Filters;
using BRARENEX.Workflow.Apis.Helper.Enums;
using BRARENEX.Workflow.Apis.Models.Authentication;
using BRARENEX.Workflow.Apis.Models.ClusterConfigurations;
using BRARENEX.Workflow.Apis.Models.Shared;
using BRARENEX.Workflow.Apis.Transactions.Interfaces;
using System.Linq;
using System.Net.Http;
using System.Web.Configuration;
using System.Web.Http;
using BRARENEX.Common.Constants;

namespace BRARENEX.Workflow.Apis.Controllers
{
    /// <summary>
    /// This Controller manages the data required by the configuration page.
    /// </summary>
    [ValidateRights]
    [RoutePrefix("panel-conf")]
    public class ConfigurationsController : BaseController
    {
        #region Transactions

        /// <summary>
        /// Being readonly, these fields can only be assigned in a constructor, and no other member
        /// can replace them afterwards.
        /// </summary>
        private readonly IHcConfigurationsTransaction _hcConfigurationsTransection;
        private readonly IUserPermissionsTransaction _userPermTransaction;
        private readonly IDiskUsageTransaction _diskUsageTransaction;
        private readonly IBandWidthUsageTransaction _bandWidthUsageTransaction;
        private readonly IUserTransaction _userTransaction;
        private readonly ITokenTransaction _tokenTransaction;
        private readonly IFormMandatoryFieldsTransaction _formMandatoryFieldTransaction;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor the get all the required obj instances from the dependency container
        /// </summary>
        /// <param name="hcConfigurationsTransection"></param>
        /// <param name="userPermTransaction"></param>
        /// <param name="diskUsageTransaction"></param>
        /// <param name="bandWidthUsageTransaction"></param>
        /// <param name="userTransaction"></param>
        /// <param name="tokenTransaction"></param>
        /// <param name="formMandatoryFieldTransaction"></param>
        public ConfigurationsController(IHcConfigurationsTransaction hcConfigurationsTransection,
            IUserPermissionsTransaction userPermTransaction,
            IDiskUsageTransaction diskUsageTransaction, IBandWidthUsageTransaction bandWidthUsageTransaction, IUserTransaction userTransaction, ITokenTransaction tokenTransaction, IFormMandatoryFieldsTransaction formMandatoryFieldTransaction)
        {
            _hcConfigurationsTransection = hcConfigurationsTransection;
            _userPermTransaction = userPermTransaction;
            _diskUsageTransaction = diskUsageTransaction;
            _bandWidthUsageTransaction = bandWidthUsageTransaction;
            _userTransaction = userTransaction;
            _tokenTransaction = tokenTransaction;
            _formMandatoryFieldTransaction = formMandatoryFieldTransaction;
        }


        #endregion

        #region Disk Usage Controll
        /// <summary>
        /// get the disk settings
        /// </summary>
        /// <param name="metadata">query parameter to see if response should contain metadata or not</param>
        /// <returns></returns>
        [HttpGet, Route("disk-usage-settings")]
        public HttpResponseMessage GetDiskUseageSettings(bool metadata = true)
        {
            // metadata binds from the query string and defaults to true, so a caller has to send
            // metadata=false to leave it out of the response.
            return Request.ReturnOkResponse(_diskUsageTransaction.GetDiskUsageSettings(metadata));
        }

        #endregion

        #region Bandwidth Usage Control
        /// <summary>
        /// get the bandwidth usage data
        /// </summary>
        /// <param name="metadata">query parameter to see if response should contain metadata or not</param>
        /// <returns></returns>
        [HttpGet, Route("bandwidth-usage-settings")]
        public HttpResponseMessage GetBandwidthUseageSettings(bool metadata = true)
        {
            // As with the disk settings, leaving out the metadata query value means it is
            // included.
            return Request.ReturnOkResponse(_bandWidthUsageTransaction.GetBandwidthUsageSettings(metadata));
        }

        /// <summary>
        /// save the disk usage settings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [HttpPost, Route("disk-usage-settings"), ValidateModel, Audit("DiskUsageSettings", "SaveDiskUsageSettings")]
        public HttpResponseMessage SaveDiskUsageSettings(ConfigurationItemsInputDto settings)
        {
            // This shares the disk-usage-settings route with the GET action, and Web API picks
            // between them by HTTP verb alone.
            return Request.ReturnOkResponse(_diskUsageTransaction.SaveDiskUsageSettings(settings, ApiUserId));
        }

        /// <summary>
        /// save the bandwidth usage settings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [HttpPost, Route("bandwidth-usage-settings"), ValidateModel, Audit("BandwidthUsageSettings", "SaveBandwidthUsageSettings")]
        public HttpResponseMessage SaveBandwidthUsageSettings(ConfigurationItemsInputDto settings)
        {
            return Request.ReturnOkResponse(_bandWidthUsageTransaction.SaveBandwidthUsageSettings(settings, ApiUserId));
        }

        #endregion

        #region Password Complexity Control
        /// <summary>
        /// get password settings
        /// </summary>
        /// <param name="metadata">query parameter to see if response should contain metadata or not</param>
        /// <returns></returns>
        [HttpGet, Route("password-complexity")]
        public HttpResponseMessage GetPasswordComplexity(bool metadata = true)
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetConfigurations(ConfigurationSectionsEnum.PasswordComplexity, metadata));
        }

        /// <summary>
        /// update the password complexity settings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [HttpPut, Route("password-complexity"), ValidateModel, Audit("DisplaySettings", "UpdatePasswordComplexity")]
        public HttpResponseMessage UpdatePasswordComplexity(ConfigurationItemsInputDto settings)
        {
            // Unlike the other save actions this one answers PUT, and its audit entry is filed
            // under DisplaySettings rather than a password category.
            return Request.ReturnOkResponse(_hcConfigurationsTransection.SaveConfigurations(ConfigurationSectionsEnum.PasswordComplexity, settings, ApiUserId));
        }

        #endregion

        #region General Settings Control
        /// <summary>
        /// get the general settings
        /// </summary>
        /// <param name="metadata">query parameter to see if response should contain metadata or not</param>
        /// <returns></returns>
        [HttpGet, Route("general-settings")]
        public HttpResponseMessage GetGeneralSettings(bool metadata = true)
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetConfigurations(ConfigurationSectionsEnum.GeneralSettings, metadata));
        }

        /// <summary>
        /// update the general settings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [HttpPost, Route("general-settings"), Audit("GeneralSettings", "SaveGeneralSettings"), ValidateModel]
        public HttpResponseMessage SaveGeneralSettings(ConfigurationItemsInputDto settings)
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.SaveConfigurations(ConfigurationSectionsEnum.GeneralSettings, settings, ApiUserId));
        }
        #endregion

        #region Additional Services
        /// <summary>
        /// Get AdditionalService list
        /// </summary>
        [HttpGet, Route("additional-services")]
        public HttpResponseMessage GetAdditionalServices(bool metadata = true)
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetConfigurations(ConfigurationSectionsEnum.AddionalServices, metadata));
        }

        /// <summary>
        /// Save additional services
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [HttpPost, Route("additional-services"), Audit("AdditionalServicesSettings", "SaveAdditionalServices"), ValidateModel]
        public HttpResponseMessage SaveAdditionalServices(ConfigurationItemsInputDto settings)
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.SaveConfigurations(ConfigurationSectionsEnum.AddionalServices, settings, ApiUserId));
        }
        #endregion

        #region Host Panel Access

        /// <summary>
        /// Get host panel access
        /// </summary>
        /// <param name="accessType"> accessType ? "static|dynamic"</param>
        /// <returns></returns>
        [HttpGet, Route("host-panel-access")]
        public HttpResponseMessage HostPanelAccess(string accessType)
        {
            // accessType has no default, so Web API only selects this action when the query string
            // carries it; a request without it finds no matching action.
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetHostPanelAccess(accessType));
        }

        /// <summary>
        /// Get host panel access configuration
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("host-panel-access-conf")]
        public HttpResponseMessage HostPanelAccessConf()
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetHostPanelAccessConf());
        }

        /// <summary>
        ///  Save HostPanel Access configuration
        /// </summary>
        /// <param name="confDto"></param>
        /// <returns></returns>
        [HttpPost, Route("host-panel-access-conf")]
        public HttpResponseMessage SaveHostPanelAccessConf(HostPanelAccessConfDto confDto)
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.SaveHostPanelAccessConf(confDto, ApiUserId));
        }

        /// <summary>
        ///  Permit Host Panel Access
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost, Route("host-panel-access"), ValidateModel, Audit("Configurations", "PermitHostPanelAccess", customFieldValue: "input.Website")]
        public HttpResponseMessage PermitHostPanelAccess(HostPanelAccessListDto input)
        {
            return Request.ReturnPostResponse(_hcConfigurationsTransection.PermitHostPanelAccess(input, ApiUserId));
        }

        /// <summary>
        ///  Delete HostPanelAccess
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpDelete, Route("host-panel-access"), Audit("Configurations", "DeleteHostPanelAccess", "input.HostPanelAccessId")]
        public HttpResponseMessage DeleteHostPanelAccess([FromBody] HostPanelAccessDeleteDto input)
        {
            // [FromBody] makes Web API read the DELETE request's body, so a client or proxy that
            // strips bodies from DELETE requests leaves input without its values.
            _hcConfigurationsTransection.DeleteHostPanelAccess(input == null ? 0 : input.HostPanelAccessId, ApiUserId);
            return Request.ReturnOkResponse(input);
        }

        #endregion


        #region Auth Settings
        /// <summary>
        /// Get a auth setting type configurations list
        /// </summary>
        [HttpGet, Route("auth-setting-types")]
        public HttpResponseMessage GetAuthSettingTypes()
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetAuthSettingTypes());
        }

        /// <summary>
        /// Get active auth setting type configuration
        /// </summary>
        [HttpGet, Route("auth-setting-types/active")]
        public HttpResponseMessage GetActiveAuthSettingType()
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetActiveAuthSettingType());
        }

        /// <summary>
        /// Get auth settings
        /// </summary>
        /// <param name="sectionName">Display name of auth settings to fetch a specific list of settings</param>
        /// <returns></returns>
        [HttpGet, Route("auth-settings")]
        public HttpResponseMessage GetAuthSettings([FromUri]string sectionName, bool metadata = true)
        {
            // sectionName comes from the query string, and metadata falls back to true when it is
            // absent.
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetAuthSettings(sectionName, metadata, ApiUserId));
        }

        /// <summary>
        ///  save auth settings
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="authType">auth type: AD | LDAP | Radius</param>
        /// <returns></returns>
        [HttpPost, Route("auth-settings"), Audit("AuthSettings", "SaveAuthSettings"), ValidateModel]
        public HttpResponseMessage SaveAuthSettings(ConfigurationItemsInputDto settings, [FromUri]string authType)
        {
            // authType is read from the query string, while settings comes from the body; the two
            // parts of one request have to agree.
            return Request.ReturnOkResponse(_hcConfigurationsTransection.SaveAuthSettings(settings, authType, ApiUserId));
        }

        /// <summary>
        /// Do a test of all auth settings
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [HttpPost, Route("verify-auth-settings"), ValidateModel, Audit("AuthSettings", "VerifyAuthSettings")]
        public HttpResponseMessage VerifyAuthSettings(VerifyAuthSettingsDto settings)
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.VerifyAuthSettings(settings, ApiUserId));
        }

        #endregion

        #region Device Notification Settings

        /// <summary>
        /// Get device notification setting
        /// </summary>
        /// <returns></returns>
        [HttpGet, Route("device-notifications")]
        public HttpResponseMessage GetDeviceNotificationSetting()
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetConfigurations(ConfigurationSectionsEnum.DeviceNotification, true));
        }

        /// <summary>
        /// Save device notification setting
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [HttpPost, Route("device-notifications"), ValidateModel, Audit("Configurations", "SaveDeviceNotificationSetting")]
        public HttpResponseMessage SaveDeviceNotificationSetting(ConfigurationItemsInputDto settings)
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.SaveConfigurations(ConfigurationSectionsEnum.DeviceNotification, settings, ApiUserId));
        }
        #endregion

        #region 2Factor Authetication

        /// <summary>
        /// Get a 2Factor authentication settings
        /// </summary>
        [HttpGet, Route("2fa/settings")]
        public HttpResponseMessage Get2FactorAuthSettings()
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.GetConfigurations(ConfigurationSectionsEnum.TwoFactorAuthSettings, true));
        }

        /// <summary>
        /// Get list of all available 2Factor authentication types
        /// </summary>
        /// <param name="isActive">0 | 1 - 0 default means false - 1 means true</param>
        /// <returns></returns>
        [HttpGet, Route("2fa/types")]
        public HttpResponseMessage Get2FactorAuthTypes(bool isActive = false)
        {
            return Request.ReturnOkResponse(_hcConfigurationsTransection.Get2FactorAuthTypes(isActive));
        }

        /// <summary>
        /// Save 2Factor authentication settings
        /// </summary>
        [HttpPost, Route("2fa/settings"), Audit("Configurations", "Save2FactorAuthSettings"), ValidateModel]
        public HttpResponseMessage Save2FactorAuthSettings(TwoFactorAuthConfigurationDto settings)
        {
            // The route combines with the class prefix to give panel-conf/2fa/settings, which the
            // GET action above also uses with a different verb.
            return Request.ReturnOkResponse(_hcConfigurationsTransection.Save2FactorAuthSettings(settings.ActiveTypes, ToConfigurationItemsInput(new { settings.IsEnabled }), ApiUserId));
        }

        /// <summary>
        /// Get user selected 2 factor auth settings
        /// </summary>
        [HttpGet, Route("2fa/user-settings")]
        public HttpResponseMessage GetUser2FASettings()
        {
            return Request.ReturnOkResponse(_userTransaction.GetUser2FASettings(ApiUserId));
        }

        /// <summary>
        /// save user 2FA setting
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        [HttpPost, Route("2fa/user-settings"), Audit("Configurations", "SaveUser2FASettings", customFieldValue: "settings.AuthType"), ValidateModel]
        public HttpResponseMessage SaveUser2FASettings(TwoFASettingDto settings)
        {
            // The audit custom field "settings.AuthType" matches this parameter's name and
            // property path, so renaming either one should be mirrored there.
            return Request.ReturnOkResponse(_userTransaction.SaveUser2FASettings(settings, ApiUserId));
        }

        /// <summary>
        /// Generate and get 2Factor auth application settings
        /// </summary>
        [HttpGet, Route("2fa/auth-app-settings")]
        public HttpResponseMessage GenerateAuthAppConf()
        {
            return Request.ReturnOkResponse(_userTransaction.GenerateAuthAppConf(ApiUserId));
        }

        /// <summary>
        /// AllowAnonymous exempts this action from authorization filters that look for it, so the
        /// caller identifies itself only through the authToken query value.
        /// </summary>
        [HttpGet, Route("2fa/types/selected"), AllowAnonymous]
        public HttpResponseMessage GetSelectedUser2FAType(string authToken)
        {
            // authToken has no default, so a request without it in the query string does not match
            // this action.
            var user = _tokenTransaction.GetUserByToken(authToken);
            return user == null ? Unauthorized("Unknown token.", 10001010) : Request.ReturnOkResponse(new { _userTransaction.GetUser2FASettings(user.Id).AuthType });
        }

        /// <summary>
        /// The full path is panel-conf/2fa/settings/auth-app/otp, and the OTP arrives in the body
        /// as a TwoFASettingDto.
        /// </summary>
        [HttpPut, Route("2fa/settings/auth-app/otp"), ValidateModel]
        public HttpResponseMessage VerifyOTP(TwoFASettingDto input)
        {
            return Request.ReturnOkResponse(_userTransaction.VerifyOTP(input, ApiUserId));
        }

        /// <summary>
        /// SendVerificationCode
        /// </summary>
        /// <param name="authtype"></param>
        /// <returns></returns>
        [Audit("Configurations", "SendVerificationCode", customFieldValue: "authtype"), HttpPut, Route("2fa/types/send-verification-code")]
        public HttpResponseMessage SendVerificationCode(string authtype)
        {
            // The audit custom field "authtype" matches this parameter's name exactly, lower case
            // included, so a rename should be mirrored in the attribute.
            return Request.ReturnOkResponse(new { Email = _userTransaction.SendVerificationCode(authtype, ApiUserId) });
        }
        #endregion


        /// <summary>
        /// This is a helper function
        /// </summary>
        /// <param name="configurationItems"></param>
        /// <returns></returns>
        private static ConfigurationItemsInputDto ToConfigurationItemsInput(object configurationItems)
        {
            // Being private, this method is never exposed as an action, because Web API only
            // routes public methods.
            return new ConfigurationItemsInputDto
            {
                Items = configurationItems.GetType().GetProperties()
                    .Select(p => new ConfigurationItemDto { Name = p.Name, Value = System.Convert.ToString(p.GetValue(configurationItems)) }).ToList()
            };
        }

        /// <summary>
        /// Get all mandatory fields of a form
        /// </summary>
        [HttpGet, Route("form-mandatory-fields/{formName}")]
        public HttpResponseMessage GetAllMandatoryFields(string formName)
        {
            // formName is taken from the route segment, so it is always present when this action
            // is reached, though it may hold any text.
            return Request.ReturnOkResponse(_formMandatoryFieldTransaction.GetAllMandatoryFields(formName));
        }
    }
}
