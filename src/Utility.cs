using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Wad.Elbert.Data;
using SubSonic;
using System.Data;

using System.DirectoryServices;
using SubSonic.Utilities;
using System.Text.RegularExpressions;
using System.Collections;
using System.Security;

namespace MitaNix.PeoplePassword.DataImportConsole
{
    #region <<Enumerators>>
    public enum LocalizableAttributeCountryCodes
    {
        Default
    }

    public enum LocalizableAttributeName
    {
        Prompt,
        Description
    }

    public enum ParentObjectType
    {
        RequiredQuestion = 1,
        CustomQuestion = 2
    }

    public enum EnrollmentTemplateUserType
    {
        UserEmail,
        DomainUser,
        UPN
    }

    public enum LdapConfigurationResource
    {
        EnrollmentCenter = 1,
        RecoveryCenterSearch,
        HelpDeskSearch,
        ProfileWizardGroupSearch,
        ReportCenterSearch
    }

    internal enum LdapLogicalOperator
    {
        AND,
        NOT,
        OR
    }
    #endregion

    public class Utility
    {
        #region <<File Constants>>
        private const char HEADER_DELIM = ':';
        private const string HEADER_PROMPT = "Prompt";
        private const string HEADER_RESPONSE = "Response";
        #endregion

        #region LDAP Constants
        public const string LDAP_PROP_NAME_CN = "cn";
        public const string LDAP_PROP_NAME_SAM_ACCOUNT_NAME = "samaccountname";
        public const string LDAP_PROP_NAME_DISPLAY_NAME = "displayname";
        public const string LDAP_PROP_NAME_FIRST_NAME = "givenname";
        public const string LDAP_PROP_NAME_LAST_NAME = "sn";
        public const string LDAP_PROP_NAME_DN = "distinguishedname";
        public const string LDAP_PROP_NAME_ADS_PATH = "adspath";
        public const string LDAP_PROP_NAME_OBJECT_SID = "objectsid";
        public const string LDAP_PROP_NAME_USER_PRINCIPAL_NAME = "userprincipalname";
        public const string LDAP_PROP_DEFAULT_NAMING_CONTEXT = "defaultnamingcontext";
        public const string LDAP_PROP_CONFIGURATION_NAMING_CONTEXT = "configurationnamingcontext";
        public const string LDAP_PROP_SCHEMA_NAMING_CONTEXT = "schemanamingcontext";
        public const string LDAP_PROP_ROOT_DOMAIN_NAMING_CONTEXT = "rootdomainnamingcontext";
        public const string LDAP_PROP_DNS_HOST_NAME = "dnshostname";
        public const string LDAP_PROP_LDAP_SERVICE_NAME = "ldapservicename";
        public const string LDAP_PROP_SERVER_NAME = "servername";
        #endregion

        #region <<Methods>>
        /// <summary>
        /// Each physical line becomes one record, so a quoted field holding a line break is split
        /// across two records. A null stream yields an empty list.
        /// </summary>
        public static List<List<string>> ParseCsvData(Stream data)
        {
            List<List<string>> returnValue = new List<List<string>>();

            if (data != null)
            {
                StreamReader reader = new StreamReader(data);
                while (!reader.EndOfStream)
                {
                    returnValue.Add(ParseCsvRecord(reader.ReadLine()));
                }
            }

            return returnValue;
        }

        /// <summary>
        /// userIds is filled as a side effect with the ID of every user matched and saved. Returns
        /// an empty list unless there is a non-empty header plus at least one more line.
        /// </summary>
        public static List<Enrollment> ParseEnrollmentTemplate(List<List<string>> data, List<int> userIds)
        {
            List<Enrollment> returnValue = new List<Enrollment>();

            // We need to have at least two lines for the header and records to be compatible
            if (data != null && data.Count > 1 && data[0] != null && data[0].Count > 0)
            {
                // This allows us to read the header.  By noting which type of header we have (UPN, Domain\User, User email) then we know
                // how to parse the rest of the file.
                EnrollmentTemplateUserType userType = EnrollmentTemplateUserType.UserEmail;

                // This is the index of the first question column. Example:
                // "UPN,AlternateEmailAddress,Response:3" gives 1, then 2 after the alternate email
                // check, so Response:3 is column 2.
                int headerIndex = 1;

                // We need to determine which user type we are provided with: UPN, Domain\User, User Email
                try
                {
                    // The first header cell must exactly match an enum name such as "UPN".
                    // Otherwise the file is treated as the domain-and-account layout, which uses
                    // two identity columns.
                    userType = (EnrollmentTemplateUserType)Enum.Parse(typeof(EnrollmentTemplateUserType), data[0][0]);
                    if (userType == EnrollmentTemplateUserType.DomainUser)
                    {
                        headerIndex = 2;
                    }
                }
                catch
                {
                    // This is bad form and is a hack to account for the default user type in the template file prior to versions greater than 1.0 so there was no
                    // header to account for the indiciation of the user identificiation in the file--before it was always sAMAccountName.
                    userType = EnrollmentTemplateUserType.DomainUser;
                    headerIndex = 2;
                }

                // If there is an alternate email address then we need to account for it in the header
                bool bAlternateEmailAddress = false;
                // The alternate email column is recognised only directly after the identity
                // columns, with this exact case-sensitive name.
                if (headerIndex < data[0].Count && data[0][headerIndex] == "AlternateEmailAddress")
                {
                    bAlternateEmailAddress = true;
                    headerIndex++;
                }

                // Parse the headers into a list of questions tied to the various and sundry headers that match
                List<object> questions = new List<object>();
                // Prompts of the required questions keyed on the challenge ID so we don't repeat the database queries for every user
                Dictionary<int, string> requiredQuestionPrompts = new Dictionary<int, string>();                
                
                // Entries in questions line up one-to-one with data columns from headerIndex on. A
                // "Prompt:id" header takes two columns, so it is added twice and the loop index is
                // advanced past its partner column.
                for (int headerQuestionIndex = headerIndex; headerQuestionIndex < data[0].Count; headerQuestionIndex++)
                {
                    // The string will be of header delimiter: \[prompt|response\]:(id) for valid data
                    // if the header prefix is response then we have a required question
                    // if the header prefix is prompt then we have a custom question that needs two columns parsed
                    string[] headerData = data[0][headerQuestionIndex].Split(HEADER_DELIM);

                    // If we actually have data valid for the headers we will continue processing otherwise we will just get a null reference exception
                    if (headerData.Length > 1)
                    {
                        // We want to make sure that we have the opportunity to display a friendly message here if something goes wrong
                        int headerQuestionId = -1;
                        // A header needs a numeric ID after the first colon, as in "Response:12".
                        // Anything else aborts the import, because the exception escapes to
                        // ProcessConfigurationFile.
                        if (int.TryParse(headerData[1], out headerQuestionId))
                        {
                            switch (headerData[0])
                            {
                                // Header values for required questions
                                case HEADER_RESPONSE:
                                    // We start off retrieving these by retrieving the challenges
                                    Challenge challengeObject = Challenge.FetchByID(headerQuestionId);
                                    if (challengeObject != null)
                                    {
                                        // The prompt is cached once per challenge ID. A repeated
                                        // Response ID makes the dictionary Add throw and aborts
                                        // the whole import.
                                        questions.Add(challengeObject);

                                        // Add to the collection keyed on the challenge ID so we don't waste subsequent DB queries
                                        requiredQuestionPrompts.Add(headerQuestionId, GetPrompt(challengeObject));
                                    }
                                    else
                                    {
                                        throw new ApplicationException(String.Format("Enrollment Exception: Could not find required question at index {0}:{1}", headerQuestionIndex, data[0][headerQuestionIndex]));
                                    }
                                    break;
                                // Header values for custom questions
                                case HEADER_PROMPT:
                                    // We start off retrieving these by retrieving the challenges
                                    ChallengeCustom challengeCustomObject = ChallengeCustom.FetchByID(headerQuestionId);
                                    if (challengeCustomObject != null)
                                    {
                                        // The column after a Prompt header is taken as the
                                        // response column whatever its header text says.
                                        questions.Add(challengeCustomObject);
                                        // *NOTE - We add it twice because it requires two columns in the CSV file to produce the Enrollment object
                                        questions.Add(challengeCustomObject);

                                        // To keep counters and indicies straight, we need to modify the headerQuestionIndex here.
                                        headerQuestionIndex++;
                                    }
                                    else
                                    {
                                        throw new ApplicationException(String.Format("Enrollment Exception: Could not find custom question at index {0}:{1}", headerQuestionIndex, data[0][headerQuestionIndex]));
                                    }
                                    break;
                                default:
                                    throw new ApplicationException(String.Format("Malformed header at index {0}:{1}", headerQuestionIndex, data[0][headerQuestionIndex]));
                            }
                        }
                        else
                        {
                            throw new ApplicationException(String.Format("Malformed header at index {0}:{1}", headerQuestionIndex, data[0][headerQuestionIndex]));
                        }
                    }
                    else
                    {
                        throw new ApplicationException(String.Format("Malformed header at index {0}:{1}", headerQuestionIndex, data[0][headerQuestionIndex]));
                    }
                }

                // One directory searcher and one encryption helper are shared by every data row.
                AdHelper adHelper = new AdHelper();

                EncryptionHelper encryptionHelper = new EncryptionHelper();

                // Start at 1 because the 0'th row is the header information
                for (int i = 1; i < data.Count; i++)
                {
                    // This block of code stops us from parsing empty lines, notably EOF lines (without / with CRLF)
                    if (data[i] != null && data[i].Count > 0)
                    {
                        // We ignore blank lines from the template
                        if (data[i].Count == 1 && data[i][0].Length == 0)
                        {
                            LoggingHelper.WriteMessage(String.Format("Blank line encountered at line {0}.", i), LoggingLevel.Info);
                        }
                        else
                        {
                            ParseUser(data[i], userType, bAlternateEmailAddress, adHelper, questions, headerIndex, encryptionHelper, returnValue, requiredQuestionPrompts, userIds);
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// A doubled quote inside quotes gives one literal quote; any other quote only toggles
        /// quoting and is not written. Example: a,"b,""c""",d gives a | b,"c" | d. An empty line
        /// gives one empty field, and a trailing comma gives a trailing empty field.
        /// </summary>
        private static List<string> ParseCsvRecord(string record)
        {
            List<string> parsedData = new List<string>();
            StringWriter currentObject = new StringWriter();
            bool bInMiddleOfQuote = false;
            int iRecordIndex = -1;  

            while (++iRecordIndex < record.Length)
            {
                switch (record[iRecordIndex])
                {
                    case '"':
                        if (bInMiddleOfQuote && record.Length > (iRecordIndex + 1) && record[iRecordIndex + 1] == '"')
                        {
                            // We need to add a double quote to the string
                            currentObject.Write('"');
                            iRecordIndex++;
                        }
                        else
                        {
                            // Toggle the current state of whether we are in quoted text or not
                            bInMiddleOfQuote = !bInMiddleOfQuote;
                        }
                     break;
                    case ',':
                        // If we are in the middle of a quote, it is no longer a delimiter and we write what comes after it
                        // Otherwise, we still have a delimiter so we treat it as one and don't write it
                        if (bInMiddleOfQuote)    
                        {
                            currentObject.Write(record[iRecordIndex]);
                        }
                        else
                        {
                            parsedData.Add(currentObject.ToString());
                            currentObject = new StringWriter();
                        }
                        break;
                    default:
                        currentObject.Write(record[iRecordIndex]);
                     break;
                }   
            }

            // The last field has no comma after it, so it is added here.
            parsedData.Add(currentObject.ToString());

            return parsedData;
        }

        /// <summary>
        /// Retreives the prompt given a required challenge.
        /// </summary>
        /// <param name="challenge">A challenge for which you want to obtain the prompt.</param>
        /// <returns>A challenge prompt.</returns>
        private static string GetPrompt(Challenge challenge)
        {
            string prompt = string.Empty;

            DataSet ds = new Query("LocalizableAttribute").
                WHERE("parentObjectType", (int)ParentObjectType.RequiredQuestion).
                AND("parentId", challenge.ChallengeID).
                AND("name", LocalizableAttributeName.Prompt.ToString()).
                ExecuteDataSet();

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                int localizableAttributeId = (int)ds.Tables[0].Rows[0]["localizableAttributeId"];
                DataSet ds2 = new Query("localizableAttributeValue").WHERE("localizableAttributeId", localizableAttributeId).ExecuteDataSet();
                if (ds2 != null && ds2.Tables.Count > 0 && ds2.Tables[0].Rows.Count > 0)
                {
                    prompt = ds2.Tables[0].Rows[0]["value"].ToString();
                }
            }

            return prompt;
        }

        /// <summary>
        /// Builds the identity text for log messages. For the domain-and-account layout the first
        /// two columns are joined, as in "DOMAIN,user". Math.Min keeps short rows from throwing.
        /// </summary>
        private static string GetUserIdentity(List<string> userSource, EnrollmentTemplateUserType userType)
        {
            if (userSource == null)
            {
                return string.Empty;
            }
            int count = Math.Min(userType == EnrollmentTemplateUserType.DomainUser ? 2 : 1, userSource.Count);
            return string.Join(",", userSource.GetRange(0, count).ToArray());
        }

        /// <summary>
        /// Adds enrollments for one CSV row. Every failure is logged and swallowed so the next row
        /// still runs, and a user not found in the directory adds nothing.
        /// </summary>
        private static void ParseUser(List<string> userSource, EnrollmentTemplateUserType userType, bool bAlternateEmailAddress,
            AdHelper adHelper, List<object> questions, int iQuestionIndexStart, EncryptionHelper encryptionHelper, List<Enrollment> enrollments,
            Dictionary<int, string> requiredQuestionPrompts, List<int> userIds)
        {
            UserLdapConfiguration<SearchResultCollection> configuration = null;
            SearchResult userResult = null;
            Wad.Elbert.Data.User user = null;

            // Take the CSV input line and parse it to determine what questions and answers apply to this user and then enter them into the database
            // The user data could be the UPN, the email address, or the domain and SamAccountName
            int ldapConfigurationResourceId = (int)LdapConfigurationResource.EnrollmentCenter;

            try
            {
                IList<UserLdapConfiguration<SearchResultCollection>> userLdapConfigurations = null;

                // Determine what userType they have and then extract the LDAP search criteria they actually have
                switch (userType)
                {
                    case EnrollmentTemplateUserType.UPN:
                        // userSource[0] is their UPN
                        if (userSource != null && userSource.Count > 0)
                        {
                            userLdapConfigurations = adHelper.FindUserByUpn(userSource[0], ldapConfigurationResourceId);
                        }
                        break;
                    case EnrollmentTemplateUserType.UserEmail:
                        // userSource[0] is their email
                        if (userSource != null && userSource.Count > 0)
                        {
                            userLdapConfigurations = adHelper.FindUserByEmailAddress(userSource[0], ldapConfigurationResourceId);
                        }
                        break;
                    case EnrollmentTemplateUserType.DomainUser:
                        // userSource[0] is their domain
                        // userSource[1] is their SamAccountName
                        if (userSource != null && userSource.Count > 1)
                        {
                            userLdapConfigurations = adHelper.FindUserBySamAccountName(userSource[0], userSource[1], ldapConfigurationResourceId);
                        }
                        break;
                }

                LoggingHelper.WriteMessage(string.Format("Utility.ParseUser(): userLdapConfigurations is {0}null; Count: {1}", userLdapConfigurations != null ? "not " : string.Empty, userLdapConfigurations != null ? userLdapConfigurations.Count.ToString() : "Undefined"), LoggingLevel.Verbose);

                if (userLdapConfigurations != null && userLdapConfigurations.Count > 0 && userLdapConfigurations[0].User != null && userLdapConfigurations[0].User.Count > 0)
                {
                    LoggingHelper.WriteMessage("userLdapConfigurations[0].User.Count > 0...grabbing LDAP config data", LoggingLevel.Verbose);
                    // Only the first configuration's first search result is used, even when
                    // several match.
                    configuration = userLdapConfigurations[0];
                    userResult = configuration.User[0];
                    // Only if we find a user will we proceed

                    // Debug information
                    LoggingHelper.WriteMessage(string.Format("Utility.ParseUser(): Found a valid user in LDAP configuration 0. User path: {0}", userResult != null ? userResult.Path : "Null userResult"), LoggingLevel.Verbose);
                }
                else
                {
                    LoggingHelper.WriteMessage("Utility.ParseUser(): Could not find a matching user in any LDAP configuration", LoggingLevel.Verbose);
                    LoggingHelper.WriteMessage(String.Format("Unable to find a user for importing enrollment data: {0}", GetUserIdentity(userSource, userType)), LoggingLevel.Info);
                    // This means that we didn't find a match in any of the domains, but not that any exceptions were raised.
                    return;
                }

                if (userResult != null && userResult.Properties.Contains("objectguid") && userResult.Properties["objectguid"].Count > 0)
                {
                    // This just returns the user object if it exists based on the GUID which should be a 1-to-1.
                    try
                    {
                        // The Guid constructor throws ArgumentException unless the value has
                        // exactly 16 bytes. That case is caught below and leaves user null, so the
                        // row is skipped.
                        Guid guid = new Guid((byte[])userResult.Properties["objectguid"][0]);
                        user = adHelper.FindUserData(guid);

                        // Don't create the user if they already exist--we UPDATE existing users with new enrollment data
                        if (user == null)
                        {
                            user = new Wad.Elbert.Data.User();
                            user.Guid = guid.ToByteArray();
                            user.EnrollmentDate = DateTime.Now;
                            user.LockoutDate = null;
                            user.LdapConfigurationId = configuration.LdapConfiguration.LdapConfigurationId;

                            // Only write the alternate email address if the file contains it
                            if (bAlternateEmailAddress)
                            {
                                // The alternate email column sits just before the first question
                                // column.
                                user.AlternateEmail = encryptionHelper.EncryptUTF32(userSource[iQuestionIndexStart - 1]);
                            }

                            user = adHelper.Save(user);
                        }
                        else
                        {
                            // Only write the alternate email address if the file contains it
                            if (bAlternateEmailAddress)
                            {
                                user.AlternateEmail = encryptionHelper.EncryptUTF32(userSource[iQuestionIndexStart - 1]);
                            }

                            user.EnrollmentDate = DateTime.Now;
                            user.LockoutDate = null;
                            user = adHelper.Save(user);
                        }
                    }
                    catch (ArgumentException)
                    {
                        // A GUID value of unexpected length is skipped
                    }
                }

                // The user ID is recorded before the enrollments are built, so a user whose row
                // stops early is still tracked.
                if (userResult != null && user != null)
                {
                    // Track the user IDs that we are enrolling
                    userIds.Add(user.UserID);

                    for (int i = iQuestionIndexStart; i < userSource.Count; i++)
                    {
                        // We have to check that there is a header question for this column in the csv enrollment file
                        if (questions.Count > (i - iQuestionIndexStart))
                        {
                            // If we have a Challenge Custom question then we will have to pull the response from the next index otherwise
                            // we just use the Challenge object as the response column requires a single index
                            if (questions[i - iQuestionIndexStart] is ChallengeCustom)
                            {
                                Enrollment enrollment = new Enrollment(
                                    user.UserID,
                                    encryptionHelper.EncryptUTF32(userSource[i]), // prompt
                                    string.Empty, // response will populate later
                                    string.Empty, // regex not used--so we don't populate it
                                    string.Empty, //ValidationMessage not used--so we don't populate that either
                                    (int)ResponseType.DynamicResponse,
                                    (int)EnrollmentSource.Imported);

                                // Increment this to get the next value
                                if ((i + 1) < userSource.Count)
                                {
                                    // The pre-increment consumes the response column, so the loop
                                    // continues after the pair.
                                    enrollment.Response = encryptionHelper.EncryptUTF32(userSource[++i]);
                                }
                                else
                                {
                                    LoggingHelper.WriteMessage(string.Format("Custom Question with no response at index {0}:{1}", i, userSource[i]), LoggingLevel.Info);
                                    // Returning here keeps the enrollments already added for this
                                    // row and the saved user record.
                                    return;
                                }
                                enrollments.Add(enrollment);
                            }
                            else if (questions[i - iQuestionIndexStart] is Challenge)
                            {
                                // If we have a challenge then we create a new enrollment with the prompt that was pulled while parsing the headers
                                Challenge challenge = questions[i - iQuestionIndexStart] as Challenge;

                                // Required questions take the prompt cached at header parsing, and
                                // the challenge's own regex, message and response type.
                                enrollments.Add(new Enrollment(
                                    user.UserID,
                                    encryptionHelper.EncryptUTF32(requiredQuestionPrompts[challenge.ChallengeID]),
                                    encryptionHelper.EncryptUTF32(userSource[i]),
                                    encryptionHelper.EncryptUTF32(challenge.ValidationRegex), // regex
                                    encryptionHelper.EncryptUTF32(challenge.ValidationMessage), //ValidationMessage
                                    challenge.ResponseType,
                                    (int)EnrollmentSource.Imported));
                            }
                        }
                        else
                        {
                            // --OR-- the required data is misformatted so we don't have a header for this column.
                            // We will punt in that case and not iterate out the rest of the stuctures.
                        }
                    }
                }
                else
                {
                    LoggingHelper.WriteMessage(String.Format("Unable to find user:{0}", GetUserIdentity(userSource, userType)), LoggingLevel.Info);
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.WriteMessage(string.Format("Error \"{0}\" encountered searching for user {1}", ex.Message, GetUserIdentity(userSource, userType)), LoggingLevel.Info);
            }
        }
        #endregion
    }
}
