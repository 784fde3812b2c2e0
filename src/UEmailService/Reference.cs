/*
 * Defines the WCF contracts for one email operation, and a client that passes each call on to its
 * channel. Callers fill an EmailParameter with credentials, recipient lists, subject, body and
 * attachments. The DataContract namespace is part of the serialized form, so it must match what
 * the service expects. The client's endpoint is read from the configuration entry whose contract
 * is UEmailService.IUEmailService.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

// The client of the email service, as a service reference holds it: the members that Program calls.
namespace GenerateAUPostAnalysisReport.UEmailService
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/UEmailService")]
    public class EmailParameter
    {
        [DataMember] public Credentials Credentials { get; set; }
        [DataMember] public string[] To { get; set; }
        [DataMember] public string[] CC { get; set; }
        [DataMember] public string[] BCC { get; set; }
        [DataMember] public string Subject { get; set; }
        [DataMember] public string Contents { get; set; }
        [DataMember] public Attachments[] Attachments { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/UEmailService")]
    public class Credentials
    {
        [DataMember] public string UserName { get; set; }
        [DataMember] public string Password { get; set; }
        [DataMember] public string Culture { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/UEmailService")]
    public class Attachments
    {
        [DataMember] public string FileName { get; set; }
        [DataMember] public string FileContents { get; set; }
    }

    [ServiceContract(ConfigurationName = "UEmailService.IUEmailService")]
    public interface IUEmailService
    {
        /// <summary>
        /// A default OperationContract is request-reply, so the call blocks until the service
        /// answers even though it returns nothing.
        /// </summary>
        [OperationContract]
        void SendEmailNotification(EmailParameter emailParameter);
    }

    public class UEmailServiceClient : ClientBase<IUEmailService>, IUEmailService
    {
        public void SendEmailNotification(EmailParameter emailParameter)
        {
            // A service fault or a failed connection surfaces here as an exception, and this
            // method does not close the client.
            Channel.SendEmailNotification(emailParameter);
        }
    }
}
