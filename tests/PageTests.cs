/*
 * Drives the running web page over HTTP the way a signed-in browser would, and checks its plant
 * list, grid, edit, cancel, update, refresh and job start. Browser keeps the last reply's HTML and
 * builds each postback from it: the hidden fields, the selected plant, the ticked boxes, then the
 * event target and the caller's pairs. Rows flattens the grid into pipe-joined strings so that a
 * test can compare a whole row at once. The tests pair Browser with DataUtils and the plants' job
 * logs to confirm that effects reach the database and the job server.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace PYRefresh.Tests
{
    /// <summary>
    /// A browser-like client of the running page: signs in and posts the form back as its script does.
    /// </summary>
    public class Browser
    {
        public const string Url = "http://127.0.0.1:8080/Default.aspx";
        /// <summary>
        /// Form keys use the controls' full names, which begin with this content-placeholder
        /// prefix.
        /// </summary>
        public const string Main = "ctl00$MainContent$";
        /// <summary>
        /// Each Browser has its own client, so its Authorization header goes with every request it
        /// makes.
        /// </summary>
        private readonly HttpClient oClient = new HttpClient();
        public string Page;

        public Browser(string sUser)
        {
            // Basic authentication uses the user name as the password too; a client without this
            // header gets 401.
            oClient.DefaultRequestHeaders.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(sUser + ":" + sUser)));
            // The first GET fills Page so that the first postback has hidden fields to send back.
            Page = oClient.GetStringAsync(Url).Result;
        }

        /// <summary>
        /// Posts the hidden fields, the chosen plant and the ticked editable boxes, then sFields' name, value pairs.
        /// </summary>
        public void PostBack(string sTarget, string sArgument, params string[] sFields)
        {
            // Every field named with two leading underscores is taken, with HTML entities decoded;
            // ToDictionary throws if the page repeats a name.
            var oFields = Regex.Matches(Page, "name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(oHidden => oHidden.Groups[1].Value, oHidden => HttpUtility.HtmlDecode(oHidden.Groups[2].Value));
            // If no option is selected, the failed match gives an empty string, which posts the
            // blank plant.
            oFields[Main + "ddlPlants"] = Regex.Match(Page, "<option selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
            // A ticked box is posted as "on" and an unticked one is left out, as a browser does.
            foreach (Match oBox in Regex.Matches(Page, "name=\"([^\"]*)\" checked=\"checked\" />"))
            {
                oFields[oBox.Groups[1].Value] = "on";
            }
            // With an empty target, the button's name and value pair in sFields tells the page
            // which button was clicked.
            oFields["__EVENTTARGET"] = sTarget;
            oFields["__EVENTARGUMENT"] = sArgument;
            // sFields is read in pairs, and a later pair overwrites any scraped value with the
            // same key; an odd count throws at i + 1.
            for (int i = 0; i < sFields.Length; i += 2)
            {
                oFields[sFields[i]] = sFields[i + 1];
            }
            HttpResponseMessage oResponse = oClient.PostAsync(Url, new FormUrlEncodedContent(oFields)).Result;
            // A non-success reply throws here; otherwise the reply becomes the Page that the next
            // call reads.
            Page = oResponse.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The grid's rows, cells joined by |; a read-only box shows as [x] or [-], an editable one as (x) or (-).
        /// </summary>
        public string[] Rows()
        {
            // Skip(1) drops the header row; with no table the result is empty.
            return Regex.Matches(Page, "<tr>(.*?)</tr>", RegexOptions.Singleline).Cast<Match>().Skip(1).Select(oRow =>
            {
                // For example, a disabled ticked box becomes [x] and an editable unticked one
                // becomes (-).
                string sRow = Regex.Replace(oRow.Groups[1].Value, "<input[^>]*checkbox[^>]*>", oBox =>
                    string.Format(oBox.Value.Contains("disabled") ? "[{0}]" : "({0})", oBox.Value.Contains("checked=") ? "x" : "-"));
                // Cell borders become |, then tags, &nbsp; and all whitespace go, which turns the
                // Update and Cancel links into "UpdateCancel" and leaves an empty last cell as a
                // trailing |.
                return Regex.Replace(Regex.Replace(sRow, "</td>\\s*<td>", "|"), "<[^>]*>|&nbsp;|\\s", "");
            }).ToArray();
        }
    }

    /// <summary>
    /// The page's jobs, run signed in against the running page and the plant stand-ins.
    /// </summary>
    public class PageTests
    {
        /// <summary>
        /// Each call opens a new session and posts the plant dropdown as the event target.
        /// </summary>
        private static Browser ChoosePlant(string sPlant)
        {
            Browser oBrowser = new Browser("bob");
            oBrowser.PostBack(Browser.Main + "ddlPlants", "", Browser.Main + "ddlPlants", sPlant);
            return oBrowser;
        }

        /// <summary>
        /// The log is read from .run four levels above the output folder; callers compare the
        /// counts before and after.
        /// </summary>
        private static int JobsStarted(string sLog)
        {
            string sText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.run", sLog));
            return Regex.Matches(sText, "Job 'RefreshTest' started successfully.").Count;
        }

        [Fact]
        public void OpeningThePageShowsTheSignedInAccountAndPlantsButNoGrid()
        {
            string sPage = new Browser("alice").Page;
            Assert.Contains("Logged in as: alice", sPage);
            Assert.Matches("ddlPlants\">\\s*<option value=\"\"></option>\\s*<option value=\"Plant1\">Plant1</option>\\s*<option value=\"Plant2\">", sPage);
            Assert.Contains("value=\"Refresh\"", sPage);
            Assert.Contains("value=\"Start Job\"", sPage);
            Assert.DoesNotContain("<table", sPage);
            // A client without the header is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, new HttpClient().GetAsync(Browser.Url).Result.StatusCode);
        }

        [Fact]
        public void ChoosingAPlantListsItsRowsAndTheBlankPlantNone()
        {
            Browser oBrowser = ChoosePlant("Plant2");
            Assert.Equal(2, oBrowser.Rows().Length);
            Assert.Equal("Edit|10|Batches|[-]|", oBrowser.Rows()[0]);
            oBrowser.PostBack(Browser.Main + "ddlPlants", "", Browser.Main + "ddlPlants", "Plant1");
            Assert.Equal(3, oBrowser.Rows().Length);
            Assert.Equal("Edit|2|Shipments|[x]|alice", oBrowser.Rows()[1]);
            oBrowser.PostBack(Browser.Main + "ddlPlants", "", Browser.Main + "ddlPlants", "");
            Assert.Empty(oBrowser.Rows());
        }

        [Fact]
        public void RefreshShowsAChangeMadeInTheDatabase()
        {
            Browser oBrowser = ChoosePlant("Plant1");
            SqlParameter[] oParameters = { new SqlParameter("@id", 3L), new SqlParameter("@name", "Pallets") };
            DataUtils.GetExecNonQry(DataUtilsTests.Plant1, "UPDATE CopyParams SET TableName = @name WHERE CopyParamsID = @id", CommandType.Text, ref oParameters);
            // The grid is read again, so it shows row 3's name as set directly through DataUtils.
            oBrowser.PostBack("", "", Browser.Main + "btnRefresh", "Refresh");
            Assert.Equal("Edit|3|Pallets|[-]|", oBrowser.Rows()[2]);
        }

        [Fact]
        public void EditThenCancelSavesNothing()
        {
            Browser oBrowser = ChoosePlant("Plant1");
            // Edit$0 puts the first row into edit mode, which makes its box editable.
            oBrowser.PostBack(Browser.Main + "gvDB", "Edit$0");
            Assert.Equal("UpdateCancel|1|Orders|(-)|", oBrowser.Rows()[0]);
            // The box is posted ticked, but Cancel leaves it unticked.
            oBrowser.PostBack(Browser.Main + "gvDB", "Cancel$0", Browser.Main + "gvDB$ctl02$chkBoxNeedProcess", "on");
            Assert.Equal("Edit|1|Orders|[-]|", oBrowser.Rows()[0]);
        }

        [Fact]
        public void UpdateSavesNeedProcessWithTheSignedInAccount()
        {
            Browser oBrowser = ChoosePlant("Plant2");
            oBrowser.PostBack(Browser.Main + "gvDB", "Edit$1");
            // ctl03 names the second data row (ctl02 is the first), and ctl00 is its Update link.
            oBrowser.PostBack(Browser.Main + "gvDB$ctl03$ctl00", "", Browser.Main + "gvDB$ctl03$chkBoxNeedProcess", "on");
            Assert.Equal("Edit|11|QualityChecks|[x]|bob", oBrowser.Rows()[1]);
            // A fresh session sees the same row, so the change was saved in the database.
            Assert.Equal("Edit|11|QualityChecks|[x]|bob", ChoosePlant("Plant2").Rows()[1]);
        }

        [Fact]
        public void StartJobStartsThePlantsJobAndWithNoPlantShowsTheError()
        {
            int iPlant1 = JobsStarted("plant1.log");
            int iPlant2 = JobsStarted("plant2.log");
            Browser oBrowser = new Browser("bob");
            oBrowser.PostBack("", "", Browser.Main + "btnStartJob", "Start Job");
            // With no plant chosen, the page shows this error.
            Assert.Contains("Plant Connection not found.", oBrowser.Page);

            oBrowser = ChoosePlant("Plant2");
            oBrowser.PostBack("", "", Browser.Main + "btnStartJob", "Start Job");
            Assert.DoesNotContain("Plant Connection not found.", oBrowser.Page);
            // Only the chosen plant's log gains a start line.
            Assert.Equal(iPlant1, JobsStarted("plant1.log"));
            Assert.Equal(iPlant2 + 1, JobsStarted("plant2.log"));
        }
    }
}
