/*
 * Drives a ReportBuilder to produce a table of users: the header comes first from the column
 * dictionary, then one row per user with one cell per column key, in the dictionary's key order.
 * Column keys are lowercased before matching, so "Mail" and "MAIL" both select the mail cell. Two
 * names are computed from user fields; every other column is looked up in the user's custom
 * properties, with a resource placeholder when the value is missing.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;

namespace PENLib
{
    public static class ReportDirector
	{
		public static void Construct(ReportBuilder builder, ArrayList users, Dictionary<string, string> columns) {
			builder.BuildHeader(columns);

			// One list is reused for every row and cleared per user, so BuildRow must copy or
			// consume the row before the next iteration overwrites it.
			List<string> currentrow = new List<string>(columns.Count); 
			// Each element of the ArrayList is cast to SUserInfo; an element of any other type
			// throws InvalidCastException.
			foreach (SUserInfo user in users) {
				currentrow.Clear();
				foreach (string column in columns.Keys) {
					string columnLowercase = column.ToLower();
					switch(columnLowercase) {
						case "mail":
							currentrow.Add(GetEmails(user));
							break;
						case "expires in days":
							currentrow.Add(GetExpireIn(user));
							break;
						default:
							currentrow.Add(GetCustomColumns(user, columnLowercase));
							break;
					}
				}
				
				builder.BuildRow(currentrow);
			}
		}

        private static string GetCustomColumns(SUserInfo user, string columnLower) {
            string value;
            // A column made of the parent prefix and a name looks up that name in the parent
            // properties; if it is not found there it falls through to the custom properties under
            // the full lowercased column name.
            if (columnLower.StartsWith(SUserInfo.CPARENTPROP_STARTSWITH, StringComparison.OrdinalIgnoreCase)) {
                string propName = columnLower.Substring(SUserInfo.CPARENTPROP_STARTSWITH.Length);
                if (user.CustomParentProperties.TryGetValue(propName, out value))
                    return value;
            }

            if (user.CustomProperties.TryGetValue(columnLower, out value))
                return value;

            return Resources2.GetResourceString39();
        }

        private static string GetExpireIn(SUserInfo user) {
            StringBuilder expirationItemBuilder = new StringBuilder(32);

            // The expiry word and the optional never-expires note are built first and then placed
            // into the resource format together with NDaysToExp.
            expirationItemBuilder.Append(user.accountExpires ? Resources2.GetResourceString01() : Resources2.GetResourceString18());

            if (user.BPwdNeverExpires) {
                expirationItemBuilder.AppendFormat(" ({0})", Resources2.GetResourceString16());
            }

            return string.Format(Resources2.GetResourceString15(), user.NDaysToExp, expirationItemBuilder.ToString());
        }

        private static string GetEmails(SUserInfo user) {
            StringBuilder sb = new StringBuilder(64);

            // Copies SEmail so adding the property-based entry does not change the user's own
            // list.
            List<string> emailList = new List<string>(user.SEmail);
            
            if (!string.IsNullOrEmpty(user.EmailNameFromProperty)) {
                emailList.Add(string.Format(Resources2.GetResourceString12(), user.EmailNameFromProperty));
            }

            sb.Append(string.Join(";", emailList));
            // A non-empty result gets a trailing semicolon, e.g. "a" and "b" give "a;b;"; an empty
            // list yields the resource placeholder instead.
            sb.Append(sb.Length > 0 ? ";":Resources2.GetResourceString55());

            return sb.ToString();
        }
	}
}
