/*
 * Calls a remote web service and turns its answers into dropdown lists and a role id for the app.
 * Each lookup builds a form dictionary and passes an endpoint name to GetHttpResponse. That method
 * appends the name to the base URL, posts the form, logs the call to App Center Analytics and
 * unwraps the XML envelope into a JSON string. The lookup then deserializes that JSON, and on the
 * error text or any exception it returns an empty list or empty string instead of throwing. All
 * requests share one static cancellation token source and the same base URL, and IsConnected
 * separately checks the network and alerts the user when it is down.
 */
using ModernHttpClient;
using Newtonsoft.Json;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

using Microsoft.AppCenter.Analytics;

namespace Briletia
{
    public static class HttpBase
    {
        /// <summary>
        /// Read once, when the class is first used. Endpoint names are concatenated straight onto
        /// this value, so it must end with "/" as the fallback does; otherwise the name would run
        /// into the last path segment.
        /// </summary>
        static string BaseURL = Environment.GetEnvironmentVariable("BRILETIA_SERVICE_URL") ?? "https://services.example/MobileApi/Myservice.asmx/";

		/// <summary>
		/// Shared by every request sent from GetHttpResponse. A CancellationTokenSource cannot be
		/// reset, so once this one is cancelled every later SendAsync fails at once, and each call
		/// then yields the error text.
		/// </summary>
		static CancellationTokenSource currentToken = new CancellationTokenSource ();

        /// <summary>
        /// Every call returns a string and never null. On a send exception, any non-200 status or a
        /// body that is not the XML wrapper the result is the fixed text Constants.ERROR_STRING, which
        /// the callers below compare against.
        /// </summary>
        internal static async Task<string> GetHttpResponse (string url, Dictionary<string, string> postParameters, HttpMethod httpMethod = null)
        {
            string result = string.Empty;

            // None of the lookups in this class pass httpMethod, so each of them sends a POST.
            if (httpMethod == null)
            {
                //default - http post
                httpMethod = HttpMethod.Post;
            }

            string baseUrl = BaseURL + url;

            // The request carries the absolute URL, so the BaseAddress set on the client below
            // does not change where it is sent.
            var httpRequest = new HttpRequestMessage(httpMethod, baseUrl);
            var nativeHandler = new NativeMessageHandler();
            nativeHandler.DisableCaching = true;
			// A new HttpClient is created for each call and disposed when the using block ends.
			// This is why the response body is read and parsed inside the block.
			using (HttpClient client = new HttpClient ()) {

				client.BaseAddress = new Uri(baseUrl);
				// Thirty seconds. On expiry SendAsync throws TaskCanceledException, which the
				// catch below absorbs, so a timeout ends as the error text.
				client.Timeout = new TimeSpan (0, 0, 30);

				// postParameters must not be null, since Count is read here and the dictionary is
				// serialized for logging. With no entries, as from GetSecretaries or GetProducts,
				// the POST is sent with no body at all.
				if (postParameters.Count > 0) {
					httpRequest.Content = new FormUrlEncodedContent (postParameters);
				}

				// Every call logs its form values and full URL before sending, so any id passed
				// in, such as GlobalId, is recorded in Analytics.
				Analytics.TrackEvent ("HTTP call Started", new Dictionary<string, string>{ 
					{ "Parameters", JsonConvert.SerializeObject(postParameters) },
					{ "API", baseUrl }});

				HttpResponseMessage mResponse = null;

				try {
					// ResponseHeadersRead lets SendAsync return as soon as the headers arrive. The
					// body is pulled later by ReadAsStringAsync.
					mResponse = await client.SendAsync(httpRequest, HttpCompletionOption.ResponseHeadersRead, currentToken.Token);

				}
				catch (Exception e) {
					// Any exception is logged with its message and swallowed, including a timeout,
					// a cancellation or a failed connection. mResponse then stays null, and
					// control falls to the error branch.
					Analytics.TrackEvent ("HTTP call Got Exception", new Dictionary<string, string>{ 
						{ "Parameters", JsonConvert.SerializeObject(postParameters) },
						{ "API", baseUrl }, {"Exception", e.Message}});
				}

				// check if anything wrong in higher level
				if (mResponse != null && mResponse.StatusCode == System.Net.HttpStatusCode.OK) {

					// The whole body is read into one string, both for the log entry below and for
					// the XML parse.
					var stringBeforeParse = await mResponse.Content.ReadAsStringAsync();

					Analytics.TrackEvent ("HTTP call Got Sucess", new Dictionary<string, string>{ 
						{ "Parameters", JsonConvert.SerializeObject(postParameters) },
						{ "API", baseUrl }, {"ResponseBeforeParsing", stringBeforeParse}});

					// The service wraps its payload in an XML document. Only the Text of that
					// wrapper is returned, and callers parse it as JSON. A body that is not that
					// wrapper, such as an HTML error page, gives the fixed error text.
					try {
						using (MemoryStream ms = new MemoryStream (Encoding.UTF8.GetBytes (stringBeforeParse))) {
							// XmlSerializer reports a malformed or unexpected document as
							// InvalidOperationException, which the catch maps to the error text. A
							// wrapper whose Text is empty yields an empty string, which the
							// lookups treat like an error.
							result = ((ResposeXML)new XmlSerializer (typeof(ResposeXML)).Deserialize (ms)).Text;
						}
					} catch (InvalidOperationException) {
						result = Constants.ERROR_STRING;
					}
				} else {
					//fatal error happened
					result = Constants.ERROR_STRING;
				}
			}

            return result;
        }

        /// <summary>
        /// Every dropdown lookup follows this pattern. The method posts its parameters, rejects an
        /// empty or error result, and deserializes a DropDownResponse. It puts one placeholder row
        /// with Value -1 in front of the server rows. On any failure it returns an empty list
        /// rather than null, with no placeholder.
        /// </summary>
        public static async Task<List<DropDownTable>> GetSecretaries(bool isfilter = false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();

            var result = await HttpBase.GetHttpResponse("NllIS_SecrateriesList", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						if (isfilter) {
							// Value -1 marks the placeholder, so a selected value of -1 means
							// "All" when filtering or "Select" otherwise.
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else 
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						// Only the Add above belongs to the else, so AddRange runs after either
						// branch. If Table is null, AddRange throws ArgumentNullException, which
						// is caught, and the list keeps just the placeholder row.
						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            // Never null. An empty list means the call or the parse failed.
            return dropdownList;
        }

        /// <summary>
        /// Posts RoleId and GlobalId as given, with no substitution for null or empty values.
        /// </summary>
        public static async Task<List<DropDownTable>> GetGroups(string roleid, string empid, bool isfilter=false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();
            postDictionary.Add("RoleId", roleid);
            postDictionary.Add("GlobalId", empid);

            var result = await HttpBase .GetHttpResponse("NLLIS_Read_CirclesGroup_BasedOnRole", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						if (isfilter) {
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            return dropdownList;
        }

        /// <summary>
        /// Sends the same two keys as GetGroups and differs only in the endpoint name.
        /// </summary>
        public static async Task<List<DropDownTable>> GetGroups_Version1(string roleid, string empid, bool isfilter = false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();
            postDictionary.Add("RoleId", roleid);
            postDictionary.Add("GlobalId", empid);

            var result = await HttpBase.GetHttpResponse("NLLIS_Read_CirclesGroup_BasedOnRole_Version1", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						if (isfilter) {
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            return dropdownList;
        }

        /// <summary>
        /// Posts four keys; the employee id goes under EmployeeGlobalId here, whereas GetGroups
        /// uses GlobalId.
        /// </summary>
        public static async Task<List<DropDownTable>> GetCircles(string roleid, string empid, string circleid, string circleGid, bool isfilter = false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();
            postDictionary.Add("RoleId", roleid);
            postDictionary.Add("EmployeeGlobalId", empid);
            postDictionary.Add("CircleID", circleid);
            postDictionary.Add("CircleGid", circleGid);

            var result = await HttpBase.GetHttpResponse("NLLIS_Read_Circles_BasedOnRole", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						if (isfilter) {
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            return dropdownList;
        }

        /// <summary>
        /// Sends the same four keys as GetCircles to a separate endpoint.
        /// </summary>
        public static async Task<List<DropDownTable>> GetCircles_Version1(string roleid, string empid, string circleid, string circleGid, bool isfilter = false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();
            postDictionary.Add("RoleId", roleid);
            postDictionary.Add("EmployeeGlobalId", empid);
            postDictionary.Add("CircleID", circleid);
            postDictionary.Add("CircleGid", circleGid);

            var result = await HttpBase.GetHttpResponse("NLLIS_Read_Circles_BasedOnRole_Version1", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						if (isfilter) {
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            return dropdownList;
        }

        /// <summary>
        /// Takes no parameters, so the request goes with an empty body.
        /// </summary>
        public static async Task<List<DropDownTable>> GetFunctionalHeads(bool isfilter = false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();

            var result = await HttpBase.GetHttpResponse("NllIS_FunctionalHead", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						if (isfilter) {
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else					
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            return dropdownList;
        }

        /// <summary>
        /// Uses the same four keys as GetCircles but asks a team endpoint for the rows.
        /// </summary>
        public static async Task<List<DropDownTable>> GetOwners(string roleid, string employeeGlobalId, string circleid, string circleGid, bool isfilter=false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();
            postDictionary.Add("RoleId", roleid);
            postDictionary.Add("EmployeeGlobalId", employeeGlobalId);
            postDictionary.Add("CircleID", circleid);
            postDictionary.Add("CircleGid", circleGid);

            var result = await HttpBase.GetHttpResponse("NLLIS_Read_Team_BasedOnRole", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						if (isfilter) {
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            return dropdownList;
        }

        /// <summary>
        /// Takes no parameters, so the request goes with an empty body.
        /// </summary>
        public static async Task<List<DropDownTable>> GetCustomers(bool isfilter=false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();

            var result = await HttpBase.GetHttpResponse("GetCustomers", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						if (isfilter) {
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            return dropdownList;
        }

        /// <summary>
        /// Takes no parameters, so the request goes with an empty body.
        /// </summary>
        public static async Task<List<DropDownTable>> GetProducts(bool isfilter=false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();

            var result = await HttpBase.GetHttpResponse("GetProducts", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						if (isfilter) {
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            return dropdownList;
        }

        /// <summary>
        /// The dropdownname chooses which list the server returns and is posted under the key
        /// "Keys".
        /// </summary>
        public static async Task<List<DropDownTable>> GetLibrary(string dropdownname, bool isfilter = false)
        {
            var dropdownList = new List<DropDownTable>();

            var postDictionary = new Dictionary<string, string>();
            postDictionary.Add("Keys", dropdownname);

            var result = await HttpBase.GetHttpResponse("GetLibrary", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					DropDownResponse model = JsonConvert.DeserializeObject<DropDownResponse> (result);

					if (model != null) {
						// The comparison is case-sensitive. GetLibrary("TensionStatus") returns
						// only the server rows, while GetLibrary("TensionStatus", true) still gets
						// "All" first. A null dropdownname on the non-filter path throws
						// NullReferenceException, which the catch turns into an empty list.
						if (isfilter) {
							dropdownList.Add (new DropDownTable () { Text = "All", Value = -1});
						} else if(!dropdownname.Equals("TensionStatus"))
						dropdownList.Add (new DropDownTable () { Text = "Select", Value = -1 });

						dropdownList.AddRange (model.Table);
					}
				} catch (Exception) { }
			}

            return dropdownList;
        }


        /// <summary>
        /// Returns the Results field of the first row the role endpoint sends back, or an empty
        /// string when the call fails, the parse fails or no rows come back.
        /// </summary>
        internal static async Task<string> GetRoleID(string globalID, string circleId = null, string tensionID = null, string proposalID = null)
        {
            var roleID = string.Empty;

            var postDictionary = new Dictionary<string, string>();
            // A null or empty argument is sent as "0". For example, GetRoleID("123") posts
            // EmployeeGlobalId=123, CircleId=0, TensionId=0 and ProposalId=0.
            postDictionary.Add("EmployeeGlobalId", string.IsNullOrEmpty(globalID) ? "0" : globalID);
            postDictionary.Add("CircleId", string.IsNullOrEmpty(circleId) ? "0" : circleId);
            postDictionary.Add("TensionId", string.IsNullOrEmpty(tensionID) ? "0" : tensionID);
            postDictionary.Add("ProposalId", string.IsNullOrEmpty(proposalID) ? "0" : proposalID);
            var result = await HttpBase.GetHttpResponse("NllIS_Read_RoleId", postDictionary);

			if (!string.IsNullOrEmpty (result) && result != Constants.ERROR_STRING) {
				try {
					RoleResponse model = JsonConvert.DeserializeObject<RoleResponse> (result);
					// A null Table throws NullReferenceException here, which is caught, leaving
					// roleID empty. Any rows after the first are ignored.
					if (model != null && model.Table.Count > 0) {
						roleID = model.Table [0].Results;
					}
				} catch (Exception) { }
			}

            return roleID;
        }

        /// <summary>
        /// Has a UI side effect. Every call made while offline shows the NO_NETWORK alert before
        /// returning false, so calling it repeatedly shows the alert repeatedly.
        /// </summary>
        public static bool IsConnected()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                return true;
            }
            else
            {
                UserDialog.ShowAlert(Constants.NO_NETWORK);
                return false;
            }
        }
    }
}
