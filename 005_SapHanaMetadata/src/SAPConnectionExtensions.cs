/*
 * Authenticates against CyberArk, exchanges OAuth tokens for SAML assertions, batches CSV rows and
 * reads Kerberos configuration. CyberArkAuthenticator starts a session and answers each password
 * or MFA challenge with JSON POSTs. SendRequest copies any .ASPXAUTH cookie into the shared
 * SessionToken, and that cookie is then used to fetch a SAML response. SamlAuthenticator wraps an
 * OAuth-issued assertion in a samlp:Response envelope. Krb5ConfigReader parses krb5.conf or
 * krb5.ini through Krb5ConfigBuilder into a Krb5Section tree, which it then searches for the
 * default realm and KDC hosts.
 */
using System;
using EvdeFen.Sql;
namespace SapHana.Metadata
{
internal class CyberArkAuthenticator
:
IAuthenticator
{
/// <summary>
/// Assigned at the start of GetAuthToken and read by every private helper, so those helpers only
/// work after GetAuthToken has begun.
/// </summary>
private DataConnection connection ;
/// <summary>
/// Shared with SendRequest, which writes the .ASPXAUTH cookie into it. The polling loop also reads
/// it to detect a finished login.
/// </summary>
private SessionToken token ;
/// <summary>
/// Validates settings, makes sure a live session token exists (running Authenticate when it is
/// missing or stale), fetches the SAML response with it, then stores the token back in the session
/// cache so later calls can skip authentication.
/// </summary>
public string GetAuthToken (ConnectionHandle3 handle ){
connection =(DataConnection )handle .ZT ("connection");
SessionCache cache =connection .@is ();
token =(SessionToken )cache .ajp ("CyberArkToken" );
SsoSettings settings =new SsoSettings (connection );
string loginUrl =settings .GetLoginUrl (LoginUrlKind .LoginURL );
string user =settings .GetUserName ();
string password =settings .GetPassword ();
string mfaType =settings .GetValue ("MFAType" );
string mfaPassCode =settings .GetMfaPassCode ();
// MFATimeout, with 60 passed as its fallback, is clamped at zero and scaled by 1000. A value of 90
// becomes 90000 and a negative one becomes 0.
long timeout =System .Math .Max (StringUtil .Se (settings .GetValue ("MFATimeout" ),60),0)*1000L ;
// Both checks run before the URL is parsed, so a missing property is reported by name rather than
// as a parse failure.
if (StringUtil .aYV (loginUrl )){
throw SsoErrorResources .CreateException ("CyberArk","'{0}' connection property is required.",new object []{"SSOLoginUrl" });
}
if (StringUtil .aYV (user )){
throw SsoErrorResources .CreateException ("CyberArk","'{0}' connection property is required.",new object []{"user" });
}
UrlParts url ;
try {
url =new UrlParts (loginUrl );
} catch (System .Exception ex ){
throw new CryptoException (ex );
}
// The REST endpoints are built on baseUrl, while loginUrl is used in full only by
// FetchSamlResponse.
string baseUrl =url .y ()+"://" +url .G ();
if (token ==null ){
token =new SessionToken (connection ,baseUrl );
}
// IsExpired also clears a stale token, so Authenticate starts from an empty cookie and SendRequest
// refills it.
if (token .IsExpired ()){
Authenticate (baseUrl ,user ,password ,mfaType ,mfaPassCode ,timeout );
}
string result =FetchSamlResponse (loginUrl );
// Reached only after the SAML fetch succeeds; any exception above leaves the cache entry as it
// was.
cache .oS ("CyberArkToken" ,token );
return result ;
}
/// <summary>
/// Opens a session, then answers the challenges in array order under the same sessionId and
/// tenantId. Each challenge must resolve a mechanism, or the whole flow throws.
/// </summary>
private void Authenticate (string baseUrl ,string user ,string password ,string mfaType ,string mfaPassCode ,long timeout ){
JsonParser response =StartAuthentication (baseUrl ,user );
string tenantId =ReadValue (response ,"$['Result']['TenantId']");
string sessionId =ReadValue (response ,"$['Result']['SessionId']");
response .O ("$['Result']['Challenges']");
for (int challengeCount =response .v (),i =0;i <challengeCount ;i ++){
string passwordMechanism =null ;
string mechanismName =null ;
string mechanismId =null ;
response .O ("$['Result']['Challenges'][" +i +"]['Mechanisms']");
for (int mechanismCount =response .v (),j =0;j <mechanismCount ;j ++){
string name =ReadValue (response ,"$['Result']['Challenges'][" +i +"]['Mechanisms'][" +j +"]['Name']");
string id =ReadValue (response ,"$['Result']['Challenges'][" +i +"]['Mechanisms'][" +j +"]['MechanismId']");
// For the first non-UP mechanism, StringUtil.aYV(mechanismId) lets it be taken; later ones replace
// it only through the mfaType branch. With mechanisms [SMS, OATH] and MFAType OATH, SMS is taken
// first and then OATH replaces it.
if (StringUtil .SD (name ,"UP")){
passwordMechanism =id ;
}
else if (StringUtil .SD (name ,mfaType )||StringUtil .aYV (mechanismId )){
mechanismId =id ;
mechanismName =name ;
}
}
// A password mechanism takes priority; the MFA mechanism is used for this challenge only when no
// UP entry was found.
if (passwordMechanism !=null ){
AdvanceAuthentication (baseUrl ,"Answer" ,password ,passwordMechanism ,sessionId ,tenantId );
}
else if (mechanismId !=null ){
if (!StringUtil .aYV (mfaPassCode )){
try {
AdvanceAuthentication (baseUrl ,"Answer" ,mfaPassCode ,mechanismId ,sessionId ,tenantId );
}
catch (System .Exception ex ){
connection .jo (ex ,1);
Authenticate (baseUrl ,user ,password ,mfaType ,null ,timeout );
break ;
}
}
else {
// Out-of-band flow: StartOOB once, then Poll every 5000 until the summary is StartNextChallenge or
// a cookie has appeared. With a 60000 timeout that gives about twelve polls, and the do-while
// polls at least once even when the timeout is 0.
connection .jk (StringUtil .HV ("Initiating out-of-band mechanism '{0}'." ,mechanismName ),2);
bool completed =false ;
AdvanceAuthentication (baseUrl ,"StartOOB" ,null ,mechanismId ,sessionId ,tenantId );
connection .jk ("Polling API until the challenge is completed through user interaction or the value specified for MFATimeout is exceeded." ,2);
long deadline =BufferUtils .aSa ()+timeout ;
int interval =5000;
do {
StringUtil .L (sleepLock ,interval );
if (StringUtil .SD (AdvanceAuthentication (baseUrl ,"Poll" ,null ,mechanismId ,sessionId ,tenantId ),"StartNextChallenge" )||token .GetToken ()!=null ){
completed =true ;
break ;
}
}
while (BufferUtils .aSa ()<deadline );
// The deadline passed without the user completing the challenge.
if (!completed ){
throw SsoErrorResources .CreateException ("CyberArk","Failed to authenticate with specified MFAType.",System .Array .Empty <object >());
}
}
}
else {
throw SsoErrorResources .CreateException ("CyberArk","Failed to resolve a supported mechanism for a challenge. Verify mechanisms enabled for all configured challenges. If you have configured MFA, specify the name of the enabled mechanism as the value of MFAType.",System .Array .Empty <object >());
}
}
}
/// <summary>
/// Sends Version and User. The token is passed so a cookie set on this response is captured.
/// </summary>
private JsonParser StartAuthentication (string baseUrl ,string user ){
RequestSettings request =CreateRequest (connection );
request .sV (baseUrl +"/Security/StartAuthentication" );
JsonPathObjectBuilder body =new JsonPathObjectBuilder ();
body .L ("$['json']['Version']" ,"1.0" ,NodeKind .v );
body .L ("$['json']['User']" ,user ,NodeKind .v );
return ParseResponse (SendRequest (connection ,request ,"POST" ,body .ToString (),token ));
}
/// <summary>
/// Returns Result.Summary, which the polling loop tests. Answer is left out when empty, as it is
/// for StartOOB and Poll.
/// </summary>
private string AdvanceAuthentication (string baseUrl ,string action ,string answer ,string mechanismId ,string sessionId ,string tenantId ){
RequestSettings request =CreateRequest (connection );
request .sV (baseUrl +"/Security/AdvanceAuthentication" );
JsonPathObjectBuilder body =new JsonPathObjectBuilder ();
body .L ("$['json']['Action']" ,action ,NodeKind .v );
if (!StringUtil .aYV (answer )){
body .L ("$['json']['Answer']" ,answer ,NodeKind .v );
}
body .L ("$['json']['MechanismId']" ,mechanismId ,NodeKind .v );
body .L ("$['json']['SessionId']" ,sessionId ,NodeKind .v );
body .L ("$['json']['TenantId']" ,tenantId ,NodeKind .v );
body .L ("$['json']['PersistentLogin']" ,StringUtil .aYr (true ),NodeKind .H );
return ReadValue (ParseResponse (SendRequest (connection ,request ,"POST" ,body .ToString (),token )),"$['Result']['Summary']" );
}
/// <summary>
/// Sends the session cookie to the login URL and extracts the SAML response from the reply.
/// </summary>
private string FetchSamlResponse (string loginUrl ){
RequestSettings request =CreateRequest (connection );
request .sV (loginUrl );
request .K (".ASPXAUTH" ,token .GetToken ());
request .Gf (0);
try {
return SamlExtractor .ExtractSamlResponse (SendRequest (connection ,request ,"GET" ,null ,token ));
}
catch (System .Exception ex ){
// An error whose StringUtil.aMI text matches "302" under StringUtil.PE is reported as a
// credentials failure; any other exception is rethrown unchanged.
if (!StringUtil .PE (StringUtil .aMI (ex ),"302" ,true )){
throw ;
}
throw new OyB ("CyberArk" ,SsoErrorResources .FormatMessage ("Failed to authenticate. Verify credentials and restart the authentication." ,System .Array .Empty <object >()));
}
}
/// <summary>
/// Shared with SessionToken.Logout. The sensitive names include Answer, which carries the password
/// and passcode in AdvanceAuthentication bodies.
/// </summary>
protected internal static RequestSettings CreateRequest (DataConnection dataConnection ){
RequestSettings request =AuthModeChecker .pu (dataConnection ,false );
request .cG ("None");
request .ci ("application/json");
string []sensitiveFields ={"Answer" ,"Auth" ,"value"};
StringUtil .HK (request .CU (),sensitiveFields );
StringUtil .HK (request .Cm (),sensitiveFields );
request .VG (true );
request .Vs (true );
return request ;
}
/// <summary>
/// After a send, a non-empty .ASPXAUTH cookie updates sessionToken with its value and expiry text,
/// so the caller must pass a token whenever a cookie may come back.
/// </summary>
protected internal static string SendRequest (DataConnection dataConnection ,RequestSettings settings ,string method ,string body ,SessionToken sessionToken ){
HttpRequest request =new HttpRequest (settings ,true );
request .SetSourceUrl (body );
try {
string response =new SignOnHttpClient ().Send (request ,method );
if (request .GetCookies ()!=null ){
string cookie =(string )request .GetCookies ().A (".ASPXAUTH");
if (!StringUtil .aYV (cookie )){
Cookie parsed =Cookie .O (".ASPXAUTH=" +cookie );
if (parsed !=null &&!StringUtil .aYV (parsed .G ())){
sessionToken .SetToken (parsed .G (),parsed .s ());
}
}
}
return response ;
}
finally {
try {
request .Reset ();
}
catch (System .Exception ex ){
dataConnection .jo (ex ,1);
}
}
}
/// <summary>
/// Every response goes through CheckSuccess here, so callers can read fields without checking the
/// status themselves.
/// </summary>
private static JsonParser ParseResponse (string json ){
JsonParser parser =new JsonParser ();
parser .F (true );
parser .L (json );
parser .t ();
CheckSuccess (parser );
return parser ;
}
private static void CheckSuccess (JsonParser parser ){
// A response whose success flag does not pass StringUtil.St becomes an EvaluationException built
// from its ErrorCode (with "CyberArk" handed to StringUtil.Sy) and its Message.
if (!StringUtil .St (ReadValue (parser ,"$['success']"),true )){
string code =StringUtil .Sy (ReadValue (parser ,"$['ErrorCode']"),"CyberArk");
string message =ReadValue (parser ,"$['Message']");
throw new EvaluationException (code ,message );
}
}
/// <summary>
/// An absent path yields null rather than an exception, so optional fields simply come back null.
/// </summary>
private static string ReadValue (JsonParser parser ,string path ){
if (parser .P (path )){
parser .O (path );
return StringUtil .pe (parser .y (),true );
}
return null ;
}
/// <summary>
/// Static, so one lock object serves every authenticator instance.
/// </summary>
private static object sleepLock =new object ();
}
/// <summary>
/// Cookie value and expiry cached across calls; an expiresAt of -1 marks the cleared state.
/// </summary>
internal class SessionToken
:
FunctionState
{
private readonly DataConnection connection ;
private readonly string baseUrl ;
private string token ;
private long expiresAt ;
public SessionToken (DataConnection dataConnection ,string url ){
connection =dataConnection ;
baseUrl =url ;
}
/// <summary>
/// Without an expiry string, DateTimeValue.v() adjusted by D(1) is used. The 60-unit margin retires
/// the token early: an expiry of 1000 gives an expiresAt of 940.
/// </summary>
public void SetToken (string value ,string expires ){
token =value ;
DateTimeValue expiry ;
if (StringUtil .aYV (expires )){
expiry =DateTimeValue .v ();
expiry .D (1);
}
else {
expiry =DateTimeValue .L (expires ,"EEE, dd-MMM-yyyy HH:mm:ss z");
}
int margin =60;
expiresAt =expiry .vA ()-margin ;
}
/// <summary>
/// A null token counts as expired, and both fields are reset as a side effect.
/// </summary>
public bool IsExpired (){
if (token ==null ||DateTimeValue .v ().vA ()>expiresAt ){
token =null ;
expiresAt =-1;
return true ;
}
return false ;
}
public string GetToken (){
return token ;
}
/// <summary>
/// Sends the token as a Bearer header. Passing this lets any returned cookie update the token, and
/// errors are logged rather than thrown.
/// </summary>
public void Logout (){
try {
RequestSettings request =CyberArkAuthenticator .CreateRequest (connection );
request .sV (baseUrl +"/Security/Logout" );
request .cs ("Bearer " +token );
CyberArkAuthenticator .SendRequest (connection ,request ,"POST" ,null ,this );
}
catch (System .Exception ex ){
connection .jo (ex ,1);
}
}
}
internal class SamlAuthenticator
:
IAuthenticator
,
OutputSink
{
private string accessToken ;
private string refreshToken ;
private string expiresIn ;
private ConnectionInfo connectionInfo ;
private EvdeFen .Sql .IDataConnection connection ;
/// <summary>
/// Set to true in the only constructor, so ReadTokenResponse always wraps the token.
/// </summary>
private readonly bool wrapAssertion ;
public SamlAuthenticator (){
this .wrapAssertion =true ;
}
/// <summary>
/// Passes itself to handle.lV with SamlStartAction. The value returned is whatever
/// ReadTokenResponse stored, and stays null if that method did not run.
/// </summary>
public string GetAccessToken (ConnectionHandle3 handle ){
connection =(EvdeFen .Sql .IDataConnection )handle .ZT ("connection");
handle .lV (new SamlStartAction(), connectionInfo !=null ?connectionInfo :handle .Vh (),this );
return accessToken ;
}
public void ReadTokenResponse (ConnectionInfo info ){
string token =info .Zo ("oauthaccesstoken");
accessToken =wrapAssertion ?BuildSamlResponse (token ):token ;
refreshToken =info .Zo ("oauthrefreshtoken");
expiresIn =info .Zo ("expiresin");
}
public string GetRefreshToken (){
return refreshToken ;
}
public string GetExpiresIn (){
return expiresIn ;
}
/// <summary>
/// Reads Issuer text, the Recipient of SubjectConfirmationData and the IssueInstant of Assertion,
/// then builds a Success-status samlp:Response around the assertion. A non-empty HTTPTestFile
/// property fixes the ID to "_guid" so the output repeats.
/// </summary>
private string BuildSamlResponse (string token ){
string assertion =StringUtil .ajN (token );
XmlDomParser reader =new XmlDomParser ();
reader .q (true );
reader .SJ (assertion );
reader .Sq ("/Assertion/Issuer");
string issuer =reader .hQ ();
reader .Sq ("/Assertion/Subject/SubjectConfirmation/SubjectConfirmationData");
string recipient =GetAttribute (reader ,"Recipient");
reader .Sq ("/Assertion");
string issueInstant =GetAttribute (reader ,"IssueInstant");
string id =!StringUtil .aYV (connection .GetConnectionProperty ("HTTPTestFile"))?"guid":StringUtil .C ();
return StringUtil .ajg ("<samlp:Response ID=\"_" +id +"\" Version=\"2.0\" IssueInstant=\"" +issueInstant +"\" Destination=\"" +recipient +"\" xmlns:samlp=\"urn:oasis:names:tc:SAML:2.0:protocol\"><Issuer xmlns=\"urn:oasis:names:tc:SAML:2.0:assertion\">" +issuer +"</Issuer><samlp:Status><samlp:StatusCode Value=\"urn:oasis:names:tc:SAML:2.0:status:Success\"/></samlp:Status>" +assertion +"</samlp:Response>");
}
/// <summary>
/// Scans the current element's attributes by index and returns "" when the name is absent, so the
/// envelope gets an empty attribute instead of failing.
/// </summary>
private static string GetAttribute (XmlDomParser reader ,string name ){
for (int i =0;i <reader .VZ ();i ++){
if (StringUtil .SD (name ,reader .J (i ))){
return reader .e (i );
}
}
return "";
}
private sealed class SamlStartAction
:
OAuthTokenCommandBase
{
public override void Run (ConnectionHandle3 handle ){
this .i (handle ,new SamlTokenRequest ());
}
public SamlStartAction (){
}
}
}
/// <summary>
/// Adds the SAML2 requested_token_type to the base request and stores the handle that GetResource
/// needs.
/// </summary>
internal class SamlTokenRequest
:
OAuthTokenRequest
{
private ConnectionHandle3 handle ;
public override ConnectionInfo BuildTokenRequest (ConnectionHandle3 connectionHandle ){
this .handle =connectionHandle ;
ConnectionInfo info =base .BuildTokenRequest (connectionHandle );
info .Ik ("param:requested_token_type","urn:ietf:params:oauth:token-type:saml2");
return info ;
}
/// <summary>
/// Valid only after BuildTokenRequest has set handle. A missing Resource property is swallowed and
/// yields null.
/// </summary>
public override string GetResource (){
try {
return this .handle .Zj ("Resource");
}
catch (EvaluationException ){
}
return null ;
}
public SamlTokenRequest (){
}
}
/// <summary>
/// Runs SamlAuthenticator and writes its access token, refresh token and expiry into the handle.
/// </summary>
internal class SamlOAuthHandler
:
CommandBase
{
private readonly bool shortExpiry ;
public void Execute (ConnectionHandle3 handle ){
SamlAuthenticator authenticator =new SamlAuthenticator ();
string accessToken =authenticator .GetAccessToken (handle );
handle .VZ ().Ik ("oauthaccesstoken",accessToken );
handle .VZ ().Ik ("oauthrefreshtoken",authenticator .GetRefreshToken ());
string expiresIn =authenticator .GetExpiresIn ();
// With shortExpiry set, the reported expiry is forced to 300 whatever the server returned.
if (shortExpiry ){
expiresIn ="300";
}
handle .VZ ().Ik ("expiresin",expiresIn );
handle .hY ();
}
public string GetDefaultScope (){
return null ;
}
}
internal class SamlOAuthFlow
:
OAuthFlowCommandBase
,
CommandBase
{
public override void ExecuteFlow (ConnectionHandle3 handle ){
K (handle ,new SamlTokenRequest ());
}
public SamlOAuthFlow (){
}
}
/// <summary>
/// The first committed record is the header row; later rows are queued and handed to the handle in
/// groups of batchSize.
/// </summary>
internal class CsvRowHandler
:
RecordSink
{
/// <summary>
/// ModeRaw stores values as given, ModeDecode passes them through StringUtil.pt and aMj, and
/// ModeReplaceDelimiter swaps the delimiter for commas, so "a;b" with ";" becomes "a,b".
/// </summary>
public static int ModeRaw =0;
public static int ModeDecode =1;
public static int ModeReplaceDelimiter =2;
private ConnectionHandle3 handle ;
private System .Exception error ;
private ItemList <object >currentRow ;
private ItemList <ItemList <object >>pendingRows ;
private AttributeTable headers ;
private string delimiter ;
private int mode ;
private int batchSize ;
private bool includeEmptyRows ;
private bool headerRead ;
/// <summary>
/// Hands each queued row to the handle in order, then starts a new queue.
/// </summary>
private void FlushRows (){
for (int i =0;i <this .pendingRows .i ();i ++){
this .handle .VZ ().ZV (pendingRows .W (i ));
this .handle .hY ();
}
pendingRows =new ItemList <ItemList <object >>();
}
/// <summary>
/// Header values are always stored raw. After the header, a mode outside the three constants adds
/// nothing.
/// </summary>
public void AddValue (string value ){
if (this .headerRead ){
if (mode ==ModeRaw ){
currentRow .Add (value );
return ;
}
else if (mode ==ModeDecode ){
currentRow .Add (StringUtil .aMj (StringUtil .pt (value ,delimiter )));
return ;
}
else if (mode ==ModeReplaceDelimiter ){
currentRow .Add (value .Replace (delimiter ,","));
return ;
}
}
else {
currentRow .Add (value );
}
}
/// <summary>
/// The first call maps each header name to its column index. With batchSize 3 the third queued row
/// triggers a flush; with batchSize 0 the count never matches. Errors are kept in error rather than
/// thrown.
/// </summary>
public void CommitRecord (){
try {
if (!this .headerRead ){
headers =new AttributeTable ();
for (int i =0;i <this .currentRow .i ();i ++){
headers .F (currentRow .W (i ),i );
}
this .handle .VZ ().Zd (true );
this .handle .VZ ().ZE (headers );
this .headerRead =true ;
}
else {
if (currentRow .i ()>0||includeEmptyRows ){
pendingRows .Add (currentRow );
if (pendingRows .i ()==this .batchSize ){
FlushRows ();
}
}
}
currentRow =new ItemList <object >();
}
catch (System .Exception ex ){
this .error =new EvaluationException ("CSVHandler",StringUtil .aMI (ex ));
}
}
}
internal class KerberosLogger
:
IKerberosLogger
{
private EvdeFen .Sql .ILogger logger ;
/// <summary>
/// Does nothing without a logger. Errors log at level 0 and warnings at 3, both under "[Kerberos]".
/// </summary>
public void LogError (int code ,string message ){
if (this .logger !=null ){
this .logger .Log (0,LogCategory .K .J ("[Kerberos]"),"Error code: " +code +"Error message: " +message ,System .Array .Empty <object >());
}
}
public void LogMessage (int level ,string message ,string source ){
if (this .logger !=null ){
this .logger .Log (level ,LogCategory .K .J ("[Kerberos]"),message ,System .Array .Empty <object >());
}
}
public void LogWarning (int code ,string message ){
if (this .logger !=null ){
this .logger .Log (3,LogCategory .K .J ("[Kerberos]"),message ,System .Array .Empty <object >());
}
}
}
internal class Krb5ConfigReader
{
private EvdeFen .Sql .ILogger logger ;
/// <summary>
/// Returns the first default_realm in libdefaults, or null when the path fails StringUtil.aaN or
/// the entry is absent. Parse failures are logged and rethrown as EvaluationException.
/// </summary>
public string GetDefaultRealm (){
string realm =null ;
string path =this .GetConfigPath ();
if (!StringUtil .aaN (path )){
return realm ;
}
try {
Krb5ConfigBuilder builder =new Krb5ConfigBuilder ();
ConfigFileParser parser =new ConfigFileParser (builder );
parser .ParseFile (path );
Krb5Section section =builder .GetSection ("libdefaults");
if (section !=null ){
using (CollectionEnumerator <Krb5Relation >enumerator =section .GetRelations ().i ()){
while (enumerator .MoveNext ()){
Krb5Relation relation =enumerator .Current ;
if (StringUtil .SD (relation .GetKey (),"default_realm")){
realm =relation .GetValue ();
break ;
}
}
}
}
}
catch (System .Exception ex ){
if (this .logger !=null ){
this .logger .Log (3,LogCategory .K .J ("Kerberos Log"),"Parse krb5conf({0}) failed. Exception: {1}",new object []{path ,StringUtil .aMI (ex )});
}
throw new EvaluationException ("CoreException",StringUtil .aMI (ex ),ex );
}
return realm ;
}
/// <summary>
/// kdc and master_kdc values are collected for the realm. An empty result raises an error that the
/// catch below logs and wraps, just like a parse failure.
/// </summary>
public ItemList3 <string >GetKdcHosts (string realm ){
ItemList3 <string >hosts =new ItemList3 <string >();
string path =this .GetConfigPath ();
try {
if (StringUtil .aaN (path )){
hosts =ReadKdcHosts (realm ,path );
}
if (hosts .Sl ()==0){
throw CreateKdcNotFoundError (realm );
}
}
catch (System .Exception ex ){
if (this .logger !=null ){
this .logger .Log (3,LogCategory .K .J ("[Kerberos]"),"Parse krb5conf({0}) failed. Exception: {1}",new object []{path ,StringUtil .aMI (ex )});
}
throw new EvaluationException ("CoreException",StringUtil .aMI (ex ),ex );
}
return hosts ;
}
/// <summary>
/// KRB5_CONFIG wins when set and accepted by StringUtil.aaN. Otherwise the platform default is
/// used, and on other platforms the value is returned unchanged.
/// </summary>
private string GetConfigPath (){
string path =System .Environment .GetEnvironmentVariable ("KRB5_CONFIG");
if (StringUtil .aYV (path )||!StringUtil .aaN (path )){
string os =StringUtil .D ();
if (os .StartsWith ("Windows")){
path ="C:\\ProgramData\\MIT\\Kerberos5\\krb5.ini";
}
else if (os .StartsWith ("Unix")){
path ="/etc/krb5.conf";
}
}
return path ;
}
private ItemList3 <string >ReadKdcHosts (string realm ,string path ){
Krb5ConfigBuilder builder =new Krb5ConfigBuilder ();
ConfigFileParser parser =new ConfigFileParser (builder );
parser .ParseFile (path );
Krb5Section section =builder .GetSection ("realms");
ItemList3 <string >hosts =new ItemList3 <string >();
if (section !=null ){
section .CollectValues (realm ,"kdc",hosts );
section .CollectValues (realm ,"master_kdc",hosts );
}
return hosts ;
}
/// <summary>
/// Throws instead of returning. For realm R the message reads "Kerberos Error: Cannot find a valid
/// KDC host for Kerberos Realm R from specified properties or krb5.conf/krb5.ini".
/// </summary>
private static System .Exception CreateKdcNotFoundError (string realm ){
TextBuilder message =new TextBuilder ();
message .acM ("Kerberos Error: ");
message .acM ("Cannot find a valid KDC host for Kerberos Realm ");
message .acM (realm );
message .acM (" from specified properties or krb5.conf/krb5.ini");
throw new System .Exception (message .ToString ());
}
}
/// <summary>
/// Parser callbacks build the section tree. CloseSection registers a section in sectionMap or
/// attaches it under another with AddSubsection, and only sections in sectionMap can be found by
/// GetSection.
/// </summary>
internal sealed class Krb5ConfigBuilder
:
ParserListener
{
private SimpleStack <string >names ;
private SimpleStack <Krb5Section >sections ;
private IndexMap <string ,Krb5Section >sectionMap ;
public Krb5ConfigBuilder (){
names =new SimpleStack <string >();
sections =new SimpleStack <Krb5Section >();
sectionMap =new IndexMap <string ,Krb5Section >();
}
public void OpenSection (string name ){
if (name ==null ){
Krb5Section section =new Krb5Section (names .H ());
sections .H (section );
}
else {
Krb5Section section =new Krb5Section (name );
sections .H (section );
}
}
public void CloseSection (){
if (sections .L ()==1){
Krb5Section section =sections .H ();
sectionMap .v (section .GetName (),section );
}
else {
Krb5Section section =sections .H ();
sections .C ().AddSubsection (section );
}
}
public void PushSectionName (string name ){
names .H (name );
}
public void AddRelation (string value ){
string key =names .H ();
sections .C ().AddRelation (key ,value );
}
public Krb5Section GetSection (string name ){
if (name !=null ){
return sectionMap .i (name );
}
return null ;
}
}
/// <summary>
/// Node of the parsed configuration, holding ordered key-value relations and nested sections.
/// </summary>
internal sealed class Krb5Section
{
private string name ;
private ItemList3 <Krb5Relation >relations ;
private ItemList3 <Krb5Section >subsections ;
public Krb5Section (string sectionName ){
name =sectionName ;
relations =new ItemList3 <Krb5Relation >();
subsections =new ItemList3 <Krb5Section >();
}
public string GetName (){
return name ;
}
public ItemList3 <Krb5Section >GetSubsections (){
return subsections ;
}
public ItemList3 <Krb5Relation >GetRelations (){
return relations ;
}
public bool HasSubsections (){
if (subsections .Sl ()>0){
return true ;
}
return false ;
}
public void AddRelation (string key ,string value ){
relations .Add (new Krb5Relation (key ,value ));
}
public void AddSubsection (Krb5Section section ){
subsections .Add (section );
}
/// <summary>
/// A null key yields nothing. A null sectionName reads this section's own relations; otherwise
/// matching subsections are searched. For realms containing R with kdc = a and kdc = b, the values
/// become [a, b].
/// </summary>
public void CollectValues (string sectionName ,string key ,ItemList3 <string >values ){
if (key ==null ){
return ;
}
if (sectionName ==null ){
CollectFromRelations (relations ,key ,values );
}
else {
if (HasSubsections ()){
CollectFromSubsections (subsections ,sectionName ,key ,values );
}
}
}
/// <summary>
/// Every sibling whose name matches contributes its relations; the search descends only into
/// sections that do not match.
/// </summary>
private static void CollectFromSubsections (ItemList3 <Krb5Section >list ,string sectionName ,string key ,ItemList3 <string >values ){
Krb5Section section =null ;
for (int i =0;i <list .Sl ();i ++){
section =list .Mr (i );
if (section .GetName ().Equals (sectionName )){
CollectFromRelations (section .GetRelations (),key ,values );
}
else if (section .HasSubsections ()){
CollectFromSubsections (section .GetSubsections (),sectionName ,key ,values );
}
}
}
/// <summary>
/// Keys are compared with string.Equals, so matching is exact and case-sensitive, and duplicates
/// are all kept.
/// </summary>
private static void CollectFromRelations (ItemList3 <Krb5Relation >list ,string key ,ItemList3 <string >values ){
Krb5Relation relation =null ;
for (int i =0;i <list .Sl ();i ++){
relation =list .Mr (i );
if (relation .GetKey ().Equals (key )){
values .Add (relation .GetValue ());
}
}
}
}
internal sealed class Krb5Relation
{
private string key ;
private string value ;
public Krb5Relation (string relationKey ,string relationValue ){
key =relationKey ;
value =relationValue ;
}
public string GetKey (){
return key ;
}
public string GetValue (){
return value ;
}
}
}
