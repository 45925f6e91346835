/*
 * Pulls JIRA Software boards, the sprints of scrum boards and board projects through BoardClient,
 * and writes them to the import file via SaveData. Each fetch pages by raising StartAt by
 * MaxResults and recursing until a page comes back short or empty. GetBoardsData must run first,
 * because it fills the board id lists that the parallel sprint and project passes iterate. Sprints
 * from all scrum boards collect in a concurrent queue and are saved once, deduplicated, after the
 * sprint pass. Nothing here clears these collections, so repeated calls on one instance append to
 * earlier results.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Briritor.Extensions.JIRAIntegration.Clients;
using Briritor.Extensions.JIRAIntegration.Data;
using Briritor.Extensions.JIRAIntegration.Data.Models;
using Briritor.Extensions.JIRAIntegration.Data.Requests;

namespace Briritor.Extensions.JIRAIntegration.Managers
{
    public class BoardManager : IntegrationManager {
        public IBoardClient BoardClient { get; set; }

        /// <summary>
        /// Every board id seen, scrum or not; only the project pass reads it.
        /// </summary>
        private List<string> _boardIds = new List<string>();
        /// <summary>
        /// Ids of boards whose type equals "scrum" ignoring case; only these get sprint requests.
        /// </summary>
        private List<string> _scrumBoardIds = new List<string>();
        /// <summary>
        /// Several threads fill this at once during the sprint pass, and the same sprint can arrive
        /// from more than one board.
        /// </summary>
        private ConcurrentQueue<Sprint> _sprints = new ConcurrentQueue<Sprint>();

        public BoardManager(IntegrationContext context) : base(context) {
            BoardClient = new BoardClient(
                context.HttpHelper,
                Context.TempDir);
        }

        public void GetBoardsAndSprintsData() {
            var request = new GetBoardsRequest(
                Context.ServerUrl,
                Context.Username,
                Context.Password,
                0,
                Context.PageSize);

            GetBoardsData(request, true);
            GetBoardSprintsData(true);
            SaveSprints();
            GetBoardProjectsData();
        }

        private void GetBoardsData(
            GetBoardsRequest request,
            bool saveImportData) {

            var data = new JIRASoftwareData();
            var response = BoardClient.GetBoards(request);

            if (response.Boards.Count == 0) {
                return;
            }

            foreach (var board in response.Boards) {
                board.DataConnectionName = Context.DataConnectionName;
                data.Boards.Add(board);
                _boardIds.Add(board.Id);

                if (board.Type.ToLowerInvariant().Equals("scrum")) {
                    _scrumBoardIds.Add(board.Id);
                }
            }

            // Each page is saved as soon as it is read, so the import file gets one write per
            // page.
            if (saveImportData) {
                SaveData(data, Context.TempDir, Context.ImportFile);
            }

            // A page shorter than MaxResults is the last. With 120 boards and pages of 50, calls
            // start at 0, 50 and 100, and the third returns 20 and stops; with exactly 100, a
            // third call returns none and ends at the empty check.
            if (response.Boards.Count < response.MaxResults) {
                return;
            }

            request.StartAt += response.MaxResults.Value;
            GetBoardsData(request, saveImportData);
        }

        private void GetBoardSprintsData(bool saveImportData) {
            // Runs one paged sprint fetch per scrum board, at most MaxThreadCount at a time, and
            // blocks until all finish, so SaveSprints sees the full queue.
            Parallel.ForEach(
                _scrumBoardIds,
                new ParallelOptions {
                    MaxDegreeOfParallelism = Context.MaxThreadCount
                },
                boardId => {
                    var request = new GetBoardSprintsRequest(
                        Context.ServerUrl,
                        Context.Username,
                        Context.Password,
                        boardId,
                        0,
                        Context.PageSize);

                    GetBoardSprintsData(request, saveImportData);
                });
        }

        private void GetBoardSprintsData(
            GetBoardSprintsRequest request,
            bool saveImportData) {

            var data = new JIRASoftwareData();
            var response = BoardClient.GetBoardSprints(request);

            // Emptiness and paging follow BoardSprints, while the queued sprint objects come from
            // response.Sprints.
            if (response.BoardSprints.Count == 0) {
                return;
            }

            data.BoardSprints = response.BoardSprints;

            foreach (var sprint in response.Sprints) {
                _sprints.Enqueue(sprint);
            }

            if (saveImportData) {
                SaveData(data, Context.TempDir, Context.ImportFile);
            }

            if (response.BoardSprints.Count < response.MaxResults) {
                return;
            }

            request.StartAt += response.MaxResults.Value;
            GetBoardSprintsData(request, saveImportData);
        }

        private void SaveSprints() {
            if (_sprints.Count == 0) {
                return;
            }

            var data = new JIRASoftwareData();
            // Keeps the first sprint per Id, so a sprint shared by several boards is written once;
            // which copy survives depends on queue order, which the parallel pass does not fix.
            data.Sprints = _sprints
                .GroupBy(s => s.Id)
                .Select(g => g.First())
                .ToList();

            SaveData(data, Context.TempDir, Context.ImportFile);
        }

        private void GetBoardProjectsData() {
            Parallel.ForEach(
                _boardIds,
                new ParallelOptions {
                    MaxDegreeOfParallelism = Context.MaxThreadCount
                },
                boardId => {
                    var request = new GetBoardProjectsRequest(
                        Context.ServerUrl,
                        Context.Username,
                        Context.Password,
                        boardId,
                        0,
                        Context.PageSize);

                    GetBoardProjectsData(request);
                });
        }

        private void GetBoardProjectsData(GetBoardProjectsRequest request) {
            var data = new JIRASoftwareData();
            var response = BoardClient.GetBoardProjects(request);

            if (response.BoardProjects.Count == 0) {
                return;
            }

            data.BoardProjects = response.BoardProjects;
            SaveData(data, Context.TempDir, Context.ImportFile);

            if (response.BoardProjects.Count < response.MaxResults) {
                return;
            }

            request.StartAt += response.MaxResults.Value;
            GetBoardProjectsData(request);
        }

        /// <summary>
        /// Runs the same board and sprint passes, but saves neither boards nor board-sprint records
        /// and fetches no projects; only the deduplicated sprints are written.
        /// </summary>
        public void GetSprintsData() {
            var request = new GetBoardsRequest(
                Context.ServerUrl,
                Context.Username,
                Context.Password,
                0,
                Context.PageSize);

            GetBoardsData(request, false);
            GetBoardSprintsData(false);
            SaveSprints();
        }
    }
}
