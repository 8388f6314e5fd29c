using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using BRARENEX.DAL;
using BRARENEX.DAL.Models;
using BRARENEX.Common.Constants;
using BRARENEX.Workflow.Amazon.Office365.Result;
using BRARENEX.Workflow.Apis.Models.Office365;
using BRARENEX.Workflow.Apis.Models.User;
using BRARENEX.Workflow.Apis.Transactions.Implementations;

namespace BRARENEX.Common.Helpers
{
    /// <summary>
    /// An account to run commands with.
    /// </summary>
    public class UserInformationEntity
    {
        public string LoginName { get; set; }
        public string Password { get; set; }
    }

    public static class InformationHelper
    {
        /// <summary>
        /// The account the panel runs the resource's commands with on the server.
        /// </summary>
        public static UserInformationEntity GetUserInformationEntity(int resourceId, int serverId)
        {
            var server = DataStore.Find<Server>(serverId);
            return GetUserInformationEntity(server.UserName, server.Password);
        }

        public static UserInformationEntity GetUserInformationEntity(string loginName, string password)
        {
            return new UserInformationEntity { LoginName = loginName, Password = password };
        }

        /// <summary>
        /// The password of the server that keeps the user's command output, and that server.
        /// </summary>
        public static string GetPassword(int resourceId, int o365UserId, out int serverId)
        {
            var server = ManagedServers.ServerOf(ManagedServers.Office365);
            serverId = server.Id;
            return server.Password;
        }
    }

    public static class ProvisionHelper
    {
        /// <summary>
        /// What share of the available count the count is, in percent.
        /// </summary>
        public static double GetPercentage(int count, int available)
        {
            return count == 0 ? 0 : available <= 0 ? 100 : count * 100.0 / available;
        }

        public static O365OrganizationDto GetOrganizationInfo(int resourceId)
        {
            return Office365Tenants.Find(resourceId);
        }
    }

    public static class OrganizationHelper
    {
        public static List<object> GetSubscribedAddOns(AddOnsResult response, string subscriptionId, DateTime? expiryDate)
        {
            return response.Office365AddOnSubscriptionDetails.Select(a => (object)new
            {
                SubscriptionId = a["Identity"],
                ParentSubscriptionId = subscriptionId,
                OfferId = a["OfferId"],
                Quantity = a["Quantity"],
                ExpiryDate = expiryDate
            }).ToList();
        }

        public static object GetAllAddOns(OnlineResult response)
        {
            return response.Object;
        }
    }

    public class SendEmailHelper
    {
        /// <summary>
        /// Tells the tenant's customer that few licences are left.
        /// </summary>
        public void LicenseReachedMiniThreshholdEmails(int available, int organizationId)
        {
            var organization = Office365Tenants.Find(organizationId);
            var customer = DataStore.Find<UserDto>(u => u.CustomerId == organization.CustomerId);
            Send(customer.Email, "Office 365 licences of " + organization.Domain + " running out",
                "Fewer than 5 of the " + available + " licences of " + organization.Domain + " are left.");
        }

        /// <summary>
        /// Sends a mail from the panel (or the sender given) by the smtp settings of the
        /// configuration, into App_Data/mail where they name no pickup directory.
        /// </summary>
        public static void Send(string to, string subject, string body, string from = null)
        {
            using (var client = new SmtpClient())
            using (var message = new MailMessage(from ?? O365Constants.NotificationSender, to, subject, body))
            {
                var directory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, client.PickupDirectoryLocation ?? "App_Data/mail");
                Directory.CreateDirectory(directory);
                client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                client.PickupDirectoryLocation = directory;
                client.Send(message);
            }
        }
    }
}
