/*
 * Wraps a license server's HTTP protocol. Connect first fetches the server's RSA public key, then
 * sends a freshly generated TripleDES key and IV encrypted under it, and marks the client
 * connected only after both replies pass CheckResponse. Every API method then builds a command
 * object and hands it to SendEncryptedCommand. That method serializes the command (JSON with type
 * names, or BinaryFormatter, chosen once in the constructor), gzips it, encrypts it with the
 * session TripleDES key, posts it to the per-client "sendcommand" URL, and reverses those steps on
 * the reply. The shared WebClient, the random client Guid embedded in every URL and the TripleDES
 * provider tie all calls of one instance to one session, so Connect must succeed before any
 * command call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using MwLoggingService;
using System.Runtime.Serialization.Formatters.Binary;

using LicenseEntities;

namespace LicenseClient
{
    public class Client
    {
        /// <summary>
        /// Logger keyed by the declaring type, found through reflection; only Serialize and
        /// Deserialize write to it, logging a failure before rethrowing it.
        /// </summary>
        private static readonly ILogger log = LogFactory.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Runs once, before the first use of the type. Turning off Expect100Continue makes each
        /// UploadData POST send its body at once, without first waiting for a 100-Continue reply.
        /// The setting is process-wide, not limited to this client.
        /// </summary>
        static Client()
        {
            ServicePointManager.Expect100Continue = false;
        }
        /// <summary>
        /// The getter casts with "as", so it returns null whenever the WebClient's current proxy is
        /// not a WebProxy instance, not only when no proxy was set.
        /// </summary>
        public WebProxy Proxy
        {
            get
            {
                return webClient.Proxy as WebProxy;
            }
            set
            {
                webClient.Proxy = value;
            }
        }

        /// <summary>
        /// One WebClient carries every request of this instance: the handshake, the command calls
        /// and TestConnection.
        /// </summary>
        private WebClient webClient = new WebClient();
        /// <summary>
        /// Random per instance and placed in the path of every URL built by GetConnectionString, so
        /// two Client instances never share a session path even when they talk to the same host.
        /// </summary>
        private Guid clientId = Guid.NewGuid();
        private string hostName;
        /// <summary>
        /// Empty until Connect imports the server's public key into it; it is used only to encrypt
        /// the TripleDES IV and key during the handshake.
        /// </summary>
        private RSACryptoServiceProvider serverRSAProvider = new RSACryptoServiceProvider();
        /// <summary>
        /// Session key created in the constructor; the same provider encrypts every request and
        /// decrypts every reply in SendEncryptedCommand.
        /// </summary>
        private TripleDESCryptoServiceProvider clientDESProvider;
        /// <summary>
        /// Chooses JSON or BinaryFormatter in both Serialize and Deserialize, and is also sent to
        /// the server as the second handshake byte so both ends use the same format.
        /// </summary>
        private bool useNewSerialization;
        /// <summary>
        /// A single formatter instance serves every binary Serialize and Deserialize call of this
        /// client.
        /// </summary>
        BinaryFormatter binaryFormatter = new BinaryFormatter();

        /// <summary>
        /// Set only at the very end of Connect and never reset; CheckConnection refuses every
        /// command call while it is false.
        /// </summary>
        private bool isConnected;

        public Client(string hostName, bool useNewSerialization)
        {
            this.hostName = hostName;
            this.useNewSerialization = useNewSerialization;

            // GenerateIV and GenerateKey fill the provider with random values at its default sizes
            // (a 192-bit key and a 64-bit IV for TripleDESCryptoServiceProvider); Connect later
            // sends exactly these to the server.
            clientDESProvider = new TripleDESCryptoServiceProvider();
            clientDESProvider.GenerateIV();
            clientDESProvider.GenerateKey();
        }

        /// <summary>
        /// Two round trips, in order: getpublickey (plain bytes out, gzipped reply), then
        /// sendencryption (gzipped command carrying the RSA-encrypted session key). Any exception,
        /// including a server ErrorMessage raised by CheckResponse, leaves isConnected unchanged.
        /// </summary>
        public void Connect(byte? productId = null)
        {
            // A null productId becomes 2 before the request is built.
            productId = productId ?? (byte)2;
            // The body is two raw bytes, neither serialized nor compressed: the product id and 1
            // or 0 for useNewSerialization. For example, the default product with JSON gives {2,
            // 1}.
            var publicKeyRequest = new byte[]{productId.Value, Convert.ToByte(useNewSerialization)};
            // The reply is gzipped but not encrypted, since no session key exists yet.
            var pkResult = webClient.UploadData(GetConnectionString("getpublickey"), publicKeyRequest);
            // Deserialized as the base Response so an error reply is checked first. The cast on
            // the next step throws InvalidCastException if the server sends any other Response
            // type without an error.
            var publicKeyResponse = Deserialize<Response>(Decompress(pkResult));
            CheckResponse(publicKeyResponse);
            serverRSAProvider.ImportParameters(((GetPublicKeyResponse)publicKeyResponse).ServerPublicKey);
            // Passing true selects OAEP padding. IV and key are encrypted as two separate RSA
            // blocks, and the server needs both to decrypt later traffic.
            var encryptedIV = serverRSAProvider.Encrypt(clientDESProvider.IV, true);
            var encryptedKey = serverRSAProvider.Encrypt(clientDESProvider.Key, true);
            var ivKeyCommand = new SendEncryptionCommand { EncryptedIV = encryptedIV, EncryptedKey = encryptedKey };
            // This command is compressed but not TripleDES-encrypted, because the server cannot
            // know the session key until it has read this message.
            var compressedRequest = Compress(Serialize(ivKeyCommand));
            var connectResult = webClient.UploadData(GetConnectionString("sendencryption"), compressedRequest);
            var connectResponse = Deserialize<Response>(Decompress(connectResult));
            CheckResponse(connectResponse);
            // Reached only after both replies passed CheckResponse; from here on
            // SendEncryptedCommand accepts calls.
            isConnected = true;
        }

        #region api calls

        /// <summary>
        /// Commands without a useful payload go through the non-generic overload, but the reply is
        /// still checked, so a server ErrorMessage surfaces as InvalidOperationException.
        /// </summary>
        public void SetClientVersionInfo(string version, string userName)
        {
            var command = new SetClientVersionInfoCommand { ClientVersionInfo = version, UserName = userName};
            SendEncryptedCommand(command);
        }
        /// <summary>
        /// Each numbered Extended variant sends its own command type carrying only its own fields,
        /// so a caller sends one command per group of version details.
        /// </summary>
        public void SetClientVersionInfoExtended(string specialBuildVersion, string platform, string ciJobId, string svnRevision)
        {
            var command = new SetClientVersionInfoExtendedCommand { SpecialBuildVersion = specialBuildVersion, Platform = platform, CIJobId = ciJobId, SVNRevision = svnRevision};
            SendEncryptedCommand(command);
        }
        public void SetClientVersionInfoExtended2(string licenseVersion)
        {
            var command = new SetClientVersionInfoExtended2Command { LicenseVersion = licenseVersion};
            SendEncryptedCommand(command);
        }
        public void SetClientVersionInfoExtended3(string rhinoVersion)
        {
            var command = new SetClientVersionInfoExtended3Command { RhinoVersion = rhinoVersion};
            SendEncryptedCommand(command);
        }
        public void SetClientVersionInfoExtended4(string windowsVersion)
        {
            var command = new SetClientVersionInfoExtended4Command { WindowsVersion = windowsVersion};
            SendEncryptedCommand(command);
        }
        /// <summary>
        /// The userName argument is stored in the command's EmailAddress field. The password
        /// travels only inside the TripleDES-encrypted command body.
        /// </summary>
        public UserAuthenticationLevel AuthenticateUser(string userName, string password)
        {
            var command = new AuthenticateUserCommand { EmailAddress = userName, Password = password };
            var response = SendEncryptedCommand<AuthenticateUserResponse>(command);
            return response.Result;
        }
        /// <summary>
        /// Same shape as AuthenticateUser, but it uses the AuthenticateUser2 command and response
        /// types.
        /// </summary>
        public UserAuthenticationLevel AuthenticateUser2(string userName, string password)
        {
            var command = new AuthenticateUser2Command { EmailAddress = userName, Password = password };
            var response = SendEncryptedCommand<AuthenticateUser2Response>(command);
            return response.Result;
        }
        public SystemAuthenticationLevel AuthenticateSystem(string systemId)
        {
            var command = new AuthenticateSystemCommand { SystemId = systemId };
            var response = SendEncryptedCommand<AuthenticateSystemResponse>(command);
            return response.Result;
        }
        /// <summary>
        /// Returns the whole response instead of one field. Its ErrorMessage has already been
        /// checked, so a returned response never carries an error text.
        /// </summary>
        public CreateAccountExResponse CreateAccount(string emailAddress, string name, string password, string company, string vendorCode)
        {
            var command = new CreateAccountExCommand { EmailAddress = emailAddress, Name = name, Password = password, Company = company, VendorCode = vendorCode };
            return SendEncryptedCommand<CreateAccountExResponse>(command);
        }
        public CreateAccountWithoutConfirmationResponse CreateAccountWithoutConfirmation(string emailAddress, string name, string password, string company, string vendorCode)
        {
            var command = new CreateAccountWithoutConfirmationCommand { EmailAddress = emailAddress, Name = name, Password = password, Company = company, VendorCode = vendorCode };
            return SendEncryptedCommand<CreateAccountWithoutConfirmationResponse>(command);
        }
        /// <summary>
        /// Like every wrapper here, this method gets a freshly constructed response if the server
        /// replies with an empty body, so Result then holds that instance's default value.
        /// </summary>
        public UserConfirmationResult ConfirmAccount(string emailAddress, string password, string confirmationCode)
        {
            var command = new ConfirmAccountCommand { EmailAddress = emailAddress, Password = password, ConfirmationCode = confirmationCode };
            var response = SendEncryptedCommand<ConfirmAccountResponse>(command);
            return response.Result;
        }

        public SendConfirmationMailExResponse SendConfirmationMail(string emailAddress, string password)
        {
            var command = new SendConfirmationMailExCommand { EmailAddress = emailAddress, Password = password };
            return SendEncryptedCommand<SendConfirmationMailExResponse>(command);
        }
        public PasswordChangeMailSendResult SendPasswordChangeConfirmationMail(string emailAddress, string name)
        {
            var command = new SendPasswordChangeConfirmationMailCommand { EmailAddress = emailAddress, Name = name };
            var response = SendEncryptedCommand<SendPasswordChangeConfirmationMailResponse>(command);
            return response.Result;
        }

        public PasswordChangeResult ChangePassword(string emailAddress, string confirmationCode, string password)
        {
            var command = new ChangePasswordCommand { EmailAddress = emailAddress, ConfirmationCode = confirmationCode, Password = password };
            var response = SendEncryptedCommand<ChangePasswordResponse>(command);
            return response.Result;
        }

        public UserAuthenticationLevel GetUserAuthentication()
        {
            var command = new GetUserAuthenticationCommand();
            var response = SendEncryptedCommand<GetUserAuthenticationResponse>(command);
            return response.Result;
        }
        public SystemAuthenticationLevel GetSystemAuthentication()
        {
            var command = new GetSystemAuthenticationCommand();
            var response = SendEncryptedCommand<GetSystemAuthenticationResponse>(command);
            return response.Result;
        }
        public SystemRegistrationResult RegisterSystem(string systemId, string systemDescription)
        {
            var command = new RegisterSystemCommand { SystemId = systemId, SystemDescription = systemDescription};
            var response = SendEncryptedCommand<RegisterSystemResponse>(command);
            return response.Result;
        }
        /// <summary>
        /// Calling the generic overload with Response is equivalent to the non-generic
        /// SendEncryptedCommand; nothing from the reply is returned.
        /// </summary>
        public void DeleteRegisteredSystems(string userId)
        {
            var command = new DeleteRegisteredSystemsCommand { UserId = userId };
            SendEncryptedCommand<Response>(command);
        }
        public int GetAvailableSystemRegistrations()
        {
            var command = new GetAvailableSystemRegistrationsCommand();
            var response = SendEncryptedCommand<GetAvailableSystemRegistrationsResponse>(command);
            return response.Result;
        }
        /// <summary>
        /// The "2" variant names the user explicitly through userId; the variant without a number
        /// sends an empty command.
        /// </summary>
        public int GetAvailableSystemRegistrations2(string userId)
        {
            var command = new GetAvailableSystemRegistrations2Command() {UserId= userId};
            var response = SendEncryptedCommand<GetAvailableSystemRegistrations2Response>(command);
            return response.Result;
        }
        public int GetNumberOfActiveSystemRegistrations()
        {
            var command = new GetNumberOfActiveSystemRegistrationsCommand();
            var response = SendEncryptedCommand<GetNumberOfActiveSystemRegistrationsResponse>(command);
            return response.Result;
        }
        public int GetNumberOfActiveSystemRegistrations2(string userId)
        {
            var command = new GetNumberOfActiveSystemRegistrations2Command { UserId = userId };
            var response = SendEncryptedCommand<GetNumberOfActiveSystemRegistrations2Response>(command);
            return response.Result;
        }
        public License GetLicense(string version)
        {
            var command = new GetLicenseCommand { Version = version };
            var response = SendEncryptedCommand<GetLicenseResponse>(command);
            return response.License;
        }
        /// <summary>
        /// The second argument goes into the command's VendorCode field whether the caller passes a
        /// vendor code or a user e-mail.
        /// </summary>
        public License GetLicense(string version, string vendorCodeOrUserEmail)
        {
            var command = new GetLicense2Command { Version = version, VendorCode = vendorCodeOrUserEmail };
            var response = SendEncryptedCommand<GetLicense2Response>(command);
            return response.License;
        }
        public List<Tuple<string, string>> GetUserLicenseInfo(int userID)
        {
            var command = new GetUserLicenseInfoCommand {UserID = userID};
            var response = SendEncryptedCommand<GetUserLicenseInfoResponse>(command);
            return response.LicenseInfo;
        }

        public DateTime? GetUserLicenseRawEndDate(int userID)
        {
            var command = new GetUserLicenseRawEndDateCommand {UserID = userID};
            var response = SendEncryptedCommand<GetUserLicenseRawEndDateResponse>(command);
            return response.EndDate;
        }

        /// <summary>
        /// Sends its own command type but reads the reply as GetUserLicenseRawEndDateResponse, the
        /// same response type used by GetUserLicenseRawEndDate.
        /// </summary>
        public DateTime? GetCurrentUserLicenseRawEndDate()
        {
            var command = new GetCurrentUserLicenseRawEndDateCommand();
            var response = SendEncryptedCommand<GetUserLicenseRawEndDateResponse>(command);
            return response.EndDate;
        }
        public List<VendorLicenseFeatureInfos> GetVendorLicenseInfo()
        {
            var command = new GetVendorLicenseInfoCommand();
            var response = SendEncryptedCommand<GetVendorLicenseInfoResponse>(command);
            return response.LicenseInfo;
        }
        public List<Tuple<string, string>> GetUserFeatureInfo(int userID)
        {
            var command = new GetUserFeatureInfoCommand { UserID = userID };
            var response = SendEncryptedCommand<GetUserFeatureInfoResponse>(command);
            return response.FeatureInfo;
        }
        public List<VendorLicenseFeatureInfos> GetVendorFeatureInfo()
        {
            var command = new GetVendorFeatureInfoCommand();
            var response = SendEncryptedCommand<GetVendorFeatureInfoResponse>(command);
            return response.FeatureInfo;
        }
        /// <summary>
        /// The list is placed in the command unchanged; it reaches the server only in serialized
        /// form.
        /// </summary>
        public void SetUserLicenseInfo(int userID, List<Tuple<string, string>> changedLicenses)
        {
            var command = new SetUserLicenseInfoCommand { UserID = userID, LicenseInfo = changedLicenses};
            SendEncryptedCommand(command);
        }
        public void SetVendorLicenseInfo(int vendorID, List<Tuple<string, string>> changedLicenses)
        {
            var command = new SetVendorLicenseInfoCommand { VendorID = vendorID, LicenseInfo = changedLicenses };
            SendEncryptedCommand(command);
        }
        /// <summary>
        /// Each tuple value is a nullable bool, so an entry can carry true, false or null to the
        /// server.
        /// </summary>
        public void SetUserFeatureInfo(int userID, List<Tuple<string, bool?>> changedFeatures)
        {
            var command = new SetUserFeatureInfoCommand { UserID = userID, FeatureInfo = changedFeatures};
            SendEncryptedCommand(command);
        }
        public void SetVendorFeatureInfo(int vendorID, List<Tuple<string, bool?>> changedFeatures)
        {
            var command = new SetVendorFeatureInfoCommand { VendorID = vendorID, FeatureInfo = changedFeatures};
            SendEncryptedCommand(command);
        }

        public int GetVendorIdForVendorCode(string vendorCode)
        {
            var command = new GetVendorIdForVendorCodeCommand { VendorCode = vendorCode };
            var response = SendEncryptedCommand<GetVendorIdForVendorCodeResponse>(command);
            return response.VendorID;
        }

        /// <summary>
        /// The command type is used under its name as it stands, GeVendorCodeForVendorIdCommand.
        /// </summary>
        public string GetVendorCodeForVendorId(int vendorId)
        {
            var command = new GeVendorCodeForVendorIdCommand { VendorId = vendorId };
            var response = SendEncryptedCommand<GetVendorCodeForVendorIdResponse>(command);
            return response.VendorCode;
        }

        public void UpdateExistingLicenseTypes(List<string> existingLicenseTypes)
        {
            var command = new UpdateExistingLicenseTypesCommand { ExistingLicenseTypes = existingLicenseTypes };
            SendEncryptedCommand(command);
        }
        public Vendor GetVendorInformationOfUser(string userEmailAddress)
        {
            var command = new GetVendorInformationOfUserCommand { UserEmailAddress = userEmailAddress };
            var response = SendEncryptedCommand<GetVendorInformationOfUserResponse>(command);
            return response.Vendor;
        }

        /// <summary>
        /// The return type is a non-nullable DateTime, so an empty server reply yields whatever a
        /// freshly constructed response holds in EvaluationEndDate.
        /// </summary>
        public DateTime GetEvaluationEndDateOfUser()
        {
            var command = new GetEvaluationEndDateOfUserCommand();
            var response = SendEncryptedCommand<GetEvaluationEndDateOfUserResponse>(command);
            return response.EvaluationEndDate;
        }

        public string GetVendorCodeOfUser()
        {
            var command = new GetVendorCodeCommand();
            var response = SendEncryptedCommand<GetVendorCodeResponse>(command);
            return response.VendorCode;
        }
        public bool CheckVendorCode(string vendorCode)
        {
            var command = new CheckVendorCodeCommand { VendorCode = vendorCode };
            var response = SendEncryptedCommand<CheckVendorCodeResponse>(command);
            return response.Result;
        }
        public bool CheckEmailExists(string email)
        {
            var command = new CheckEmailExistsCommand { Email = email };
            var response = SendEncryptedCommand<CheckEmailExistsResponse>(command);
            return response.Result;
        }

        public Vendor GetVendorInformation(string vendorCode)
        {
            var command = new GetVendorInformationCommand { VendorCode = vendorCode };
            var response = SendEncryptedCommand<GetVendorInformationResponse>(command);
            return response.Vendor;
        }
        public string GetEULA(string vendorCode)
        {
            var command = new GetEULACommand { VendorCode = vendorCode };
            var response = SendEncryptedCommand<GetEULAResponse>(command);
            return response.Result;
        }
        public FeatureSet[] GetFeatureSetOfUser()
        {
            var command = new GetFeatureSetCommand();
            var response = SendEncryptedCommand<GetFeatureSetResponse>(command);
            return response.FeatureSet;
        }
        /// <summary>
        /// Same reply shape as GetFeatureSetOfUser, but this one names the user or vendor instead
        /// of relying on the connected session.
        /// </summary>
        public FeatureSet[] GetFeatureSet(string userEmailOrVendorCode)
        {
            var command = new GetFeatureSet2Command { UserEmailOrVendorCode = userEmailOrVendorCode };
            var response = SendEncryptedCommand<GetFeatureSet2Response>(command);
            return response.FeatureSet;
        }
        public List<string> GetSpecialVersions()
        {
            var command = new GetSpecialVersionsCommand();
            var response = SendEncryptedCommand<GetSpecialVersionsResponse>(command);
            return response.SpecialVersions;
        }
        public List<SpecialVersionLastUsageDate> GetSpecialVersionsWithLastUsageDate()
        {
            var command = new GetSpecialVersionsWithLastUsageDateCommand();
            var response = SendEncryptedCommand<GetSpecialVersionsWithLastUsageDateResponse>(command);
            return response.SpecialVersionLastUsageDates;
        }
        /// <summary>
        /// Sends the three values in one command; nothing is returned, and a server error surfaces
        /// as an exception.
        /// </summary>
        public void CopyFeatureSet(string specialVersion, string name, bool isDefault)
        {
            var command = new CopyFeatureSetCommand
            {
                SpecialVersion = specialVersion,
                Name = name,
                IsDefault = isDefault
            };
            SendEncryptedCommand(command);
        }

        public List<string> GetListOfFeatures()
        {
            var command = new GetListOfFeaturesCommand();
            var response = SendEncryptedCommand<GetListOfFeaturesResponse>(command);
            return response.Features;
        }

        /// <summary>
        /// originalName is sent separately from the edited FeatureSet, so the server receives both
        /// the name given here and the new contents.
        /// </summary>
        public void EditFeatureSet(string originalName, FeatureSet featureSet)
        {
            var command = new EditFeatureSetCommand
            {
                OriginalName = originalName,
                FeatureSet = featureSet
            };
            SendEncryptedCommand(command);
        }
        public void DeleteFeatureSet(FeatureSet featureSet)
        {
            var command = new DeleteFeatureSetCommand { FeatureSet = featureSet };
            SendEncryptedCommand(command);
        }
        public Guid GetUserGUID()
        {
            var command = new GetUserGUIDCommand();
            var response = SendEncryptedCommand<GetUserGUIDResponse>(command);
            return response.Result;
        }
        public List<PluginRelease2> GetPluginReleases2()
        {
            var command = new GetPluginReleases2Command();
            var response = SendEncryptedCommand<GetPluginReleases2Response>(command);
            return response.Result;
        }

        public List<string> GetVendorCodes()
        {
            var command = new GetVendorCodesCommand();
            var response = SendEncryptedCommand<GetVendorCodesResponse>(command);
            return response.VendorCodes;
        }
        public SetVendorCodeResult SetVendorCode(string vendorCode)
        {
            var command = new SetVendorCodeCommand { VendorCode = vendorCode };
            var response = SendEncryptedCommand<SetVendorCodeResponse>(command);
            return response.Result;
        }
        public void SetLicenseDuration(int licenseDuration)
        {
            var command = new SetLicenseDurationCommand{LicenseDuration = licenseDuration};
            SendEncryptedCommand(command);
        }
        public List<UserInfo> GetUserInfos()
        {
            GetUserInfosCommand command = new GetUserInfosCommand();
            var response = SendEncryptedCommand<GetUserInfosResponse>(command);
            return response.UserInfos;
        }

        public List<UserInfo2> GetUserInfos2()
        {
            GetUserInfos2Command command = new GetUserInfos2Command();
            var response = SendEncryptedCommand<GetUserInfos2Response>(command);
            return response.UserInfos;
        }

        public List<UserInfo3> GetUserInfos3()
        {
            GetUserInfos3Command command = new GetUserInfos3Command();
            var response = SendEncryptedCommand<GetUserInfos3Response>(command);
            return response.UserInfos;
        } 
        
        public UserInfo2 GetCurrentUserInfo()
        {
            GetCurrentUserInfoCommand command = new GetCurrentUserInfoCommand();
            var response = SendEncryptedCommand<GetCurrentUserInfoResponse>(command);
            return response.UserInfo;
        }          
        
        public UserInfo3 GetCurrentUserInfo3()
        {
            GetCurrentUserInfo3Command command = new GetCurrentUserInfo3Command();
            var response = SendEncryptedCommand<GetCurrentUserInfo3Response>(command);
            return response.UserInfo;
        }

        public List<string> GetSystemDescriptions()
        {
            GetSystemDescriptionsCommand command = new GetSystemDescriptionsCommand();
            var response = SendEncryptedCommand<GetSystemDescriptionsResponse>(command);
            return response.SystemDescriptions;
        }

        public bool IsEvaluationCustomer()
        {
            IsEvaluationCustomerCommand command = new IsEvaluationCustomerCommand();
            var response = SendEncryptedCommand<IsEvaluationCustomerResponse>(command);
            return response.IsEvaluationCustomer;
        }

        public List<SampleInfo> GetAvailableSamples()
        {
            GetAvailableSamplesCommand command = new GetAvailableSamplesCommand();
            var response = SendEncryptedCommand<GetAvailableSamplesResponse>(command);
            return response.SampleInfos;
        }

        /// <summary>
        /// Only sampleInfo.RelativePath is sent; a null sampleInfo throws NullReferenceException
        /// before any request is made.
        /// </summary>
        public byte[] GetSample(SampleInfo sampleInfo)
        {
            GetSampleCommand command = new GetSampleCommand {SamplePath = sampleInfo.RelativePath};
            var response = SendEncryptedCommand<GetSampleResponse>(command);
            return response.SampleData;
        }

        public byte[] GetSampleBitmapBytes(SampleInfo sampleInfo)
        {
            GetSampleBitmapCommand command = new GetSampleBitmapCommand { SamplePath = sampleInfo.RelativePath };
            var response = SendEncryptedCommand<GetSampleBitmapResponse>(command);
            return response.SampleBitmapData;
        }

        /// <summary>
        /// The reply's Success flag is returned, so a server-side failure without an ErrorMessage
        /// shows up as false rather than as an exception.
        /// </summary>
        public bool UpdateSample(string samplePath, byte[] sampleData)
        {
            UpdateSampleCommand command = new UpdateSampleCommand {SamplePath = samplePath, SampleData = sampleData};
            var response = SendEncryptedCommand<UpdateSampleResponse>(command);
            return response.Success;
        }
        
        public bool Update3dmSample(string samplePath, byte[] sampleData, byte[] sampleBitmapData)
        {
            UpdateSample3dmCommand command = new UpdateSample3dmCommand { SamplePath = samplePath, SampleData = sampleData, SampleBitmapData = sampleBitmapData };
            var response = SendEncryptedCommand<UpdateSample3dmResponse>(command);
            return response.Success;
        }

        /// <summary>
        /// Marked obsolete as a compiler warning only. successful defaults to true, not null, so
        /// callers that omit it send Success = true.
        /// </summary>
        [Obsolete("Use GetCurrentRhinoBuilds2 instead")]
        public IEnumerable<RhinoBuild> GetCurrentRhinoBuilds(string name=null, int? rhinoVersion=null, bool? successful=true, bool? signed=null)
        {
            GetCurrentRhinoBuildsCommand command = new GetCurrentRhinoBuildsCommand(){ Name= name, RhinoVersion= rhinoVersion, Success = successful, Signed = signed};
            var response = SendEncryptedCommand<GetCurrentRhinoBuildsResponse>(command);
            return response.Result;
        }
        public IEnumerable<RhinoBuild2> GetCurrentRhinoBuilds2(string name = null, int? rhinoVersion = null, bool? successful = true, bool? signed = null)
        {
            GetCurrentRhinoBuilds2Command command = new GetCurrentRhinoBuilds2Command() { Name = name, RhinoVersion = rhinoVersion, Success = successful, Signed = signed };
            var response = SendEncryptedCommand<GetCurrentRhinoBuilds2Response>(command);
            return response.Result;
        }
        public IEnumerable<RhinoBuild2> GetCurrentRhinoBuildsRestricted(string name = null, int? rhinoVersion = null, bool? successful = true, bool? signed = null, IEnumerable<string> tokens = null)
        {
            GetCurrentRhinoBuildsRestrictedCommand command = new GetCurrentRhinoBuildsRestrictedCommand() { Name = name, RhinoVersion = rhinoVersion, Success = successful, Signed = signed, Tokens = tokens };
            var response = SendEncryptedCommand<GetCurrentRhinoBuildsRestrictedResponse>(command);
            return response.Result;
        }
        
        /// <summary>
        /// The true argument makes the Obsolete attribute an error, so compiling any call to this
        /// method fails.
        /// </summary>
        [Obsolete("Use AddRhinoBuild2 instead", true)]
        public int AddRhinoBuild(string pluginName, DateTime coreCommitTime, string coreCommitHash, string rhinoSvnVersion, int rhinoVersion, bool signed=false)
        {
            AddRhinoBuildCommand command = new AddRhinoBuildCommand() { Name = pluginName, CoreTimeStamp = coreCommitTime, CommitHash = coreCommitHash, PublishTime = DateTime.Now, RhinoSvnVersion = rhinoSvnVersion, RhinoVersion = rhinoVersion, Signed=signed };
            var response = SendEncryptedCommand<AddRhinoBuildResponse>(command);
            return response.Id;
        }

        /// <summary>
        /// PublishTime is taken from DateTime.Now, the caller's local clock at call time, not a
        /// value supplied by the caller.
        /// </summary>
        public int AddRhinoBuild2(string pluginName, DateTime coreCommitTime, string coreCommitHash, string rhinoSvnVersion, int rhinoVersion, string buildJob, bool signed=false)
        {
            AddRhinoBuild2Command command = new AddRhinoBuild2Command() { Name = pluginName, CoreTimeStamp = coreCommitTime, CommitHash = coreCommitHash, PublishTime = DateTime.Now, RhinoSvnVersion = rhinoSvnVersion, RhinoVersion = rhinoVersion, Signed=signed, BuildJob=buildJob };
            var response = SendEncryptedCommand<AddRhinoBuild2Response>(command);
            return response.Id;
        }

        public void SetSuccessRhinoBuild(int id, bool success)
        {
            var command = new SetSuccessRhinoBuildCommand() { Id = id, Success = success };
            SendEncryptedCommand<Response>(command);
        }
        
        /// <summary>
        /// Returns the Id from the server's reply; isSpecial defaults to false.
        /// </summary>
        public int AddRhinoBuildToken(string name, string token, bool isSpecial=false)
        {
            var command = new AddRhinoBuildTokenCommand() { Name = name, Token = token, IsSpecial=isSpecial};
            var response = SendEncryptedCommand<AddRhinoBuildTokenResponse>(command);
            return response.Id;
        }

        /// <summary>
        /// The reply's Success flag is returned, so a missing token can surface as false without an
        /// exception.
        /// </summary>
        public bool DeleteRhinoBuildToken(int id)
        {
            var command = new DeleteRhinoBuildTokenCommand() { Id = id };
            var response = SendEncryptedCommand<DeleteRhinoBuildTokenResponse>(command);
            return response.Success;
        }
        public IEnumerable<RhinoBuildToken> GetRhinoBuildTokens()
        {
            var command = new GetRhinoBuildTokensCommand();
            var response = SendEncryptedCommand<GetRhinoBuildTokensResponse>(command);
            return response.Result;
        }

        
        /// <summary>
        /// Every filter is optional, and nulls are placed in the command as they are.
        /// </summary>
        public IEnumerable<LogItem> GetServerLogs(long? id = null, DateTime? minDate = null, DateTime? maxDate = null, int? thread = null, string level = null, string logger = null, string location = null, string message = null, string origFile = null)
        {
            var command = new GetLicenseServerLogsCommand {Id = id, MinDate = minDate, MaxDate = maxDate, Thread = thread, Level = level, Logger = logger, Location = location, Message = message, OrigFile = origFile };
            var response = SendEncryptedCommand<GetLicenseServerLogsResponse>(command);
            return response.Result;
        }

        public IEnumerable<ThirdPartyLicenseInfo> GetThirdPartyLicenseInfo(IEnumerable<ThirdPartyLicenseInfo> packagesToQuery)
        {
            var command = new GetThirdPartyLicenseInfoCommand() {UsedPackages = packagesToQuery};
            var response = SendEncryptedCommand<GetThirdPartyLicenseInfoResponse>(command);
            return response.Result;
        }


        /// <summary>
        /// Only sends a command over the existing session; it neither repeats the handshake nor
        /// changes the key, and it still requires a prior Connect.
        /// </summary>
        public void RefreshConnection()
        {
            var command = new RefreshConnectionCommand();
            SendEncryptedCommand(command);
        }

        /// <summary>
        /// All counters and the calculation data list are copied into one command, which is sent
        /// without reading anything back.
        /// </summary>
        public void SendSessionData(Guid userGUID, DateTime startTime, DateTime endTime, int verificationRuns, int machineSimulationRuns,
                                    int ncOutputRuns, List<string> calculationData)
        {
            var command = new SendSessionDataCommand
            {
                UserGUID = userGUID,
                StartTime = startTime,
                EndTime = endTime,
                VerificationRuns = verificationRuns,
                MachineSimulationRuns= machineSimulationRuns,
                NCOutputRuns = ncOutputRuns,
                CalculationData = calculationData
            };
            SendEncryptedCommand(command);
        }

        /// <summary>
        /// Builds the SendExceptionData2 command type from the five strings and sends it.
        /// </summary>
        public void SendExceptionData(string vendor, string expiration, string pluginVersion, string coreVersion, string exceptionText)
        {
            var command = new SendExceptionData2Command
            {
                Vendor = vendor,
                Expiration = expiration,
                PluginVersion = pluginVersion,
                CoreVersion = coreVersion,
                ExceptionText = exceptionText
            };
            SendEncryptedCommand(command);
        }


        /// <summary>
        /// Needs no Connect: it posts four raw bytes, without serialization, compression or
        /// encryption, to a URL without the client id. It returns true only for an exact echo; any
        /// other reply returns false with error null, and an exception returns false with the
        /// exception in error.
        /// </summary>
        public bool TestConnection(out Exception error)
        {
            error = null;
            try {
                var connectionString = $"http://{hostName}/testconnection";
                var connectResult = webClient.UploadData(connectionString, new byte[] {1, 2, 3, 4});
                // Requires exactly the four sent bytes in the same order; a longer or reordered
                // reply counts as failure.
                if (connectResult.Length == 4 && connectResult[0] == 1 && connectResult[1] == 2 &&
                    connectResult[2] == 3 && connectResult[3] == 4) {
                    return true;
                }
            }
            catch (Exception ex) {
                error = ex;
            }
            return false;
        }
        #endregion

        #region Private

        /// <summary>
        /// Used where the caller needs no typed result; the reply is still decrypted and checked.
        /// </summary>
        private Response SendEncryptedCommand(Command command)
        {
            return SendEncryptedCommand<Response>(command);
        }

        /// <summary>
        /// Steps run in a fixed order: serialize, gzip, encrypt, post, then decrypt, gunzip and
        /// deserialize on the way back. The server must apply the same order in reverse. The new()
        /// constraint lets an empty reply become a default-constructed T.
        /// </summary>
        private T SendEncryptedCommand<T>(Command command) where T : Response, new()
        {
            // Throws before any network traffic if Connect has not completed.
            CheckConnection();
            var compressedRequest = Compress(Serialize(command));
            // CreateEncryptor uses the provider's current Key and IV, the pair delivered to the
            // server in Connect. TransformFinalBlock pads the last block, so the output length is
            // a multiple of 8; for example, 13 gzip bytes become 16.
            var encryptedRequest = clientDESProvider.CreateEncryptor().TransformFinalBlock(compressedRequest, 0, compressedRequest.Length);
            var connectionString = GetConnectionString("sendcommand");
            var response = webClient.UploadData(connectionString, encryptedRequest);
            T result;
            // An empty body is treated as success: no decryption, decompression or CheckResponse
            // happens, and the caller receives a default-constructed T.
            if (0 == response.Length)
            {
                result = Activator.CreateInstance<T>();
            }
            else
            {
                // A separate decryptor built from the same key and IV undoes the server's
                // encryption; a corrupted or wrongly keyed body throws here.
                var decryptedResponse = clientDESProvider.CreateDecryptor().TransformFinalBlock(response, 0, response.Length);
                result = Deserialize<T>(Decompress(decryptedResponse));
                // Deserialize may already have built a replacement T carrying the server's
                // ErrorMessage; this check then raises it as InvalidOperationException.
                CheckResponse(result);
            }
            return result;
        }

        /// <summary>
        /// Guards every command call; only Connect sets the flag.
        /// </summary>
        private void CheckConnection()
        {
            if (!isConnected)
            {
                throw new InvalidOperationException("No connection!");
            }
        }

        /// <summary>
        /// A null or empty ErrorMessage counts as success; any other text becomes the message of
        /// the thrown InvalidOperationException.
        /// </summary>
        private void CheckResponse(Response response)
        {
            if (!string.IsNullOrEmpty(response.ErrorMessage))
            {
                throw new InvalidOperationException(response.ErrorMessage);
            }
        }

        private string GetConnectionString(string command)
        {
            return string.Format(@"http://{0}/{1}/{2}", hostName, clientId, command);
        }

        /// <summary>
        /// Reads the gzip stream in 4096-byte chunks until Read returns 0 and collects them in
        /// memory; input that is not valid gzip throws from Read.
        /// </summary>
        private byte[] Decompress(byte[] data)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (MemoryStream compressedArchiveInStream = new MemoryStream(data))
                {
                    using (GZipStream gZipStream = new GZipStream(compressedArchiveInStream, CompressionMode.Decompress))
                    {
                        var buffer = new byte[4096];
                        while (true)
                        {
                            int count = gZipStream.Read(buffer, 0, buffer.Length);
                            if (count == 0) break;
                            memoryStream.Write(buffer, 0, count);
                        }
                    }
                }
                // Called after the gzip and input streams are disposed; the output stream still
                // holds every decompressed byte.
                return memoryStream.ToArray();
            }
        }
        /// <summary>
        /// The GZipStream must be disposed before ToArray so it writes its final block and footer.
        /// ToArray still works after that disposal has also closed the MemoryStream.
        /// </summary>
        private byte[] Compress(byte[] data)
        {
            using (var memoryStream = new MemoryStream())
            {
                using (GZipStream zipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    zipStream.Write(data, 0, data.Length);
                }
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Turns a decompressed payload back into an object with the format chosen by
        /// useNewSerialization, then checks that the object is a T. A mismatched Response is
        /// replaced as described below, and any other mismatch throws.
        /// </summary>
        private T Deserialize<T>(byte[] data)
        {
            try
            {
                object content;
                if (useNewSerialization)
                {
                    // Decoded as ASCII to match Serialize, which encodes the JSON text with the
                    // same encoding.
                    var dataString = Encoding.ASCII.GetString(data);
                    // TypeNameHandling.Auto reads the $type entry that Serialize writes at the
                    // root, so DeserializeObject can rebuild the concrete response type without
                    // being told the target type.
                    var jsonSettings = new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.Auto
                    };
                    content = JsonConvert.DeserializeObject(dataString, jsonSettings);
                }
                else
                {
                    using( var ms = new MemoryStream(data))
                    content = binaryFormatter.Deserialize(ms);
                }

                // A null payload is also a mismatch, reported as "<null>" in the message.
                if (content == null || !(content is T))
                {
                    string responseType = (content != null ? content.GetType().Name : "<null>");
                    string requestType = typeof(T).Name;

                    var responseObject = content as Response;
                    // The replacement copies only ErrorMessage. For example, when a
                    // GetLicenseResponse is expected and an unknown subtype with error "X"
                    // arrives, a new GetLicenseResponse carrying "X" is returned and the caller's
                    // CheckResponse throws. With no error text, the caller gets an empty
                    // GetLicenseResponse.
                    if (responseObject != null && typeof(Response).IsAssignableFrom(typeof(T)))
                    {
                        // Happens when a newer server is connected to an older client and a new _Response (which inherits from Response)
                        // has been serialized instead of the old type
                        log.Debug("The LicenseServer returned the object type " + responseType + " while the LicenseClient expected the type " + requestType
                                  + ". Creating the correct response type now to try to fix that.");

                        // Created through reflection because T is only known to derive from
                        // Response at this point; its other fields keep their constructor
                        // defaults.
                        T fixedResponse = (T)Activator.CreateInstance(typeof(T));
                        (fixedResponse as Response).ErrorMessage = responseObject.ErrorMessage;
                        return fixedResponse;
                    }
                    else
                        throw new Exception("The LicenseServer returned the object type " + responseType + " while the LicenseClient expected the type " + requestType);
                }

                // Reached only when content is a non-null T, so the cast cannot fail.
                return (T)content;
            }
            catch (Exception ex)
            {
                // Every failure is logged here, including the mismatch exception thrown just
                // above; the bare throw keeps the original stack trace.
                log.Error("Failed to Deserialize object of type " + typeof(T).Name, ex);
                throw;
            }
        }

        /// <summary>
        /// Mirrors Deserialize: JSON text encoded as ASCII, or a BinaryFormatter stream, depending
        /// on useNewSerialization.
        /// </summary>
        private byte[] Serialize(object o)
        {
            try
            {
                if (useNewSerialization)
                {
                    var jsonSetting = new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.Auto
                    };

                    // Passing typeof(object) as the declared type makes Auto type-name handling
                    // write $type at the root, which Deserialize relies on to find the concrete
                    // command type.
                    var serialized = JsonConvert.SerializeObject(o, typeof(object), jsonSetting);
                    return Encoding.ASCII.GetBytes(serialized);
                }
                // The binary path needs every object in the graph to be marked serializable;
                // otherwise BinaryFormatter throws SerializationException, which the catch below
                // logs and rethrows.
                using (MemoryStream stream = new MemoryStream())
                {
                    binaryFormatter.Serialize(stream, o);
                    return stream.ToArray();
                }
            }
            catch (Exception ex)
            {
                // Logs the full type name of the object that failed, then rethrows the original
                // exception unchanged.
                log.Error("Failed to Serialize object of type " + o.GetType().FullName, ex);
                throw;
            }
        }
        #endregion
    }
}
