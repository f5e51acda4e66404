/*
 * Tests of fleet formations. Lineup tables are built in the shape the server sends (grids,
 * fillers, and ships with their cells), parsed into BattleFormation, and checked through Parse,
 * ToHashtable, editing and BattleShipRandomPut. The helpers lay each ship along a single row
 * starting at its column. Each test runs TestEngine.Init, opens a TestServer and logs in before
 * parsing, since Parse is given ShareData's local player, which the login sets up. The
 * random-placing tests repeat many rounds because one call's layout can differ from the next.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.Game.Logic;
using Telnenex.SailCraft.Game.ShipModels;
using Telnenex.SailCraft.Game.Ships;
using Xunit;
using static Game.Tests.TestData;

namespace Game.Tests.Jobs
{
    /// <summary>
    /// Fleet formations (flet info) and the formation rules: Parse / ToHashtable, editing, random placing.
    /// Static data: 10101 is 2x1 (rows x columns), 10201 3x1, 10301 2x2, all Hp 100; 10202 has Hp 200.
    /// </summary>
    public class FormationTests
    {
        /// <summary>
        /// Column is x and row is y, so Cell(5, 4) is the table x 5, y 4.
        /// </summary>
        static Hashtable Cell(int col, int row)
        {
            return Table("x", col, "y", row);
        }

        /// <summary>
        /// Builds one ship entry lying along a row. position_list holds cols cells from col
        /// rightward, the rectangle runs from (col,row) to (col+cols-1,row), and the anchor is the
        /// leftmost cell. For example, FormationShip(12, 10202, 0, 2, 3) covers (0,2), (1,2) and
        /// (2,2). ship_direction is always 4 here.
        /// </summary>
        static Hashtable FormationShip(int shipId, int protypeId, int col, int row, int cols)
        {
            ArrayList cells = new ArrayList();
            for (int c = col; c < col + cols; c++)
            {
                cells.Add(Cell(c, row));
            }
            return Table("ship_id", shipId, "protype_id", protypeId, "ship_direction", 4, "arch_point", Cell(col, row),
                "rect_left_bottom", Cell(col, row), "rect_right_top", Cell(col + cols - 1, row), "position_list", cells);
        }

        /// <summary>
        /// The argument order is cols first, so LineupData(6, 5, ...) is 6 columns by 5 rows.
        /// fleetarea is stored as rows*cols, which gives 30 in that case.
        /// </summary>
        static Hashtable LineupData(int cols, int rows, ArrayList fillers, params Hashtable[] ships)
        {
            return Table("grids", Table("rows", rows, "cols", cols, "fleetarea", rows * cols), "fillers", fillers, "ships", new ArrayList(ships));
        }

        [Fact]
        public void RequestLineupInfo_SendsFletInfoAndLoadsTheCurrentFormation()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // Sets the test server's current lineup to id 2, so flet must load that formation
                // as the current one.
                server.Host.State.LineupInfo["in_formation_lineup"] = "2";

                bool done = false;
                player.FleetModel.RequestLineupInfo(() => done = true, message => Assert.Fail("flet failed: " + message));
                Assert.True(TestEngine.RunUntil(() => done), "flet answered");

                // The ship ids are sorted before comparing, so the list's own order is not
                // checked.
                Assert.Equal(3, player.BattleFormationList.Count);
                Assert.Equal("2", player.CurrentBattleFormation.Id);
                Assert.Equal(8, player.CurrentBattleFormation.Rows);
                Assert.Equal(new[] { 11, 12, 13 }, player.FleetModel.GetBattleShipModelListInFormation().Select(s => s.Id).OrderBy(i => i).ToArray());
            }
        }

        [Fact]
        public void Parse_ReadsWrappedAndBareLineups_AndToHashtableParsesBack()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                PlayerModel player = ShareData.Instance.LocalPlayer;
                // 6 columns by 5 rows, with one filler at column 5, row 4. Ship 11 (10101, Hp 100)
                // takes two cells of row 0, and ship 12 (10202, Hp 200) takes three cells of row
                // 2.
                Hashtable data = LineupData(6, 5, new ArrayList { Cell(5, 4) },
                    FormationShip(11, 10101, 0, 0, 2), FormationShip(12, 10202, 0, 2, 3));

                BattleFormation wrapped = BattleFormation.Parse(player, Table("lineup_id", "7", "lineup_data", data));
                Assert.Equal("7", wrapped.Id);
                Assert.Equal(5, wrapped.Rows);
                Assert.Equal(6, wrapped.Cols);
                Assert.Equal(30, wrapped.FleetArea);
                // FleetHP is the ships' Hp added up: 100 + 200 = 300.
                Assert.Equal(300, wrapped.FleetHP);
                // Highest Hp first.
                Assert.Equal(new[] { 12, 11 }, wrapped.ShipFormationList.Select(s => s.shipId).ToArray());
                CellInChessBoardIndex filler = Assert.Single(wrapped.FillerList);
                Assert.Equal(5, filler.col);
                Assert.Equal(4, filler.row);

                // The same table without the lineup_id and lineup_data wrapper also parses, giving
                // an empty Id.
                BattleFormation bare = BattleFormation.Parse(player, data);
                Assert.Equal(string.Empty, bare.Id);
                Assert.Equal(6, bare.Cols);
                Assert.Equal(2, bare.ShipFormationList.Count);

                // Id 7 survives this parse, so ToHashtable writes the wrapped form, with the id
                // included.
                BattleFormation back = BattleFormation.Parse(player, wrapped.ToHashtable());
                Assert.Equal("7", back.Id);
                Assert.Equal(5, back.Rows);
                Assert.Equal(6, back.Cols);
                Assert.Equal(30, back.FleetArea);
                Assert.Equal(5, back.FillerList[0].col);
                for (int i = 0; i < 2; i++)
                {
                    // Ships are compared by index, so the round trip must also keep the Hp order.
                    Assert.True(back.ShipFormationList[i].ShipFormationItemIsSame(back.ShipFormationList[i], wrapped.ShipFormationList[i]));
                }
            }
        }

        [Fact]
        public void Editing_AddsNoDuplicate_UpdatesById_DumpFromCopiesDeep()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                BattleFormation formation = BattleFormation.Parse(ShareData.Instance.LocalPlayer,
                    LineupData(6, 6, new ArrayList(), FormationShip(11, 10101, 0, 0, 2)));

                // Ship 11 is already placed, so adding it again leaves one entry. Ship 12 is new
                // and gets added.
                formation.AddShipToFormation(11);
                Assert.Single(formation.ShipFormationList);
                formation.AddShipToFormation(12);
                Assert.Equal(2, formation.ShipFormationList.Count);

                // A new item for ship 11 at column 3, row 4 replaces the stored one by ship id,
                // and that same object is returned afterwards.
                ShipFormationItem moved = ShipFormationItem.Parse(FormationShip(11, 10101, 3, 4, 2));
                formation.UpdateShipFormationItem(moved);
                Assert.Same(moved, formation.GetShipFormation(11));
                // Ship 40 is not in the formation, so this update adds nothing.
                formation.UpdateShipFormationItem(ShipFormationItem.Parse(FormationShip(40, 10101, 0, 5, 2)));
                Assert.Null(formation.GetShipFormation(40));

                // The copy must copy the cells too: setting the copy's first cell of ship 11 to
                // column 5 leaves the original at column 3.
                BattleFormation copy = new BattleFormation(formation);
                copy.GetShipFormation(11).positionList[0].col = 5;
                Assert.Equal(3, formation.GetShipFormation(11).positionList[0].col);
            }
        }

        [Fact]
        public void RandomPut_PlacesEveryShipLegally_AndLeavesTheInputUntouched()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                // Square (2x2) ships: any heading fits their rectangle (long ships: the test below).
                ArrayList fillers = new ArrayList { Cell(0, 0), Cell(3, 3), Cell(5, 1) };
                // The input gives each ship two cells, yet each placed ship has four. So the
                // placing rebuilds cells from the ship's size instead of copying them. The three
                // fillers are cells that no ship may take.
                BattleFormation origin = BattleFormation.Parse(ShareData.Instance.LocalPlayer, LineupData(6, 6, fillers,
                    FormationShip(13, 10301, 1, 0, 2), FormationShip(14, 10302, 3, 4, 2)));
                // The input's JSON is captured before any placing, so the check at the end of each
                // round catches any change made to origin.
                string before = JsonText(origin);

                for (int round = 0; round < 20; round++)
                {
                    BattleFormation placed = BattleShipRandomPut.GetInstance().CalculateNewBattleFormation(origin);
                    Assert.NotSame(origin, placed);
                    Assert.Equal(new[] { 13, 14 }, placed.ShipFormationList.Select(s => s.shipId).OrderBy(i => i).ToArray());
                    // Each cell is keyed as "col,row". HashSet.Add returns false for a key already
                    // present, which is how an overlap between ships shows up.
                    HashSet<string> taken = new HashSet<string>();
                    foreach (ShipFormationItem ship in placed.ShipFormationList)
                    {
                        Assert.Equal(4, ship.positionList.Count);
                        foreach (CellInChessBoardIndex cell in ship.positionList)
                        {
                            // The board is 6x6, so columns and rows run from 0 to 5.
                            Assert.InRange(cell.col, 0, 5);
                            Assert.InRange(cell.row, 0, 5);
                            Assert.True(taken.Add(cell.col + "," + cell.row), "cells overlap at " + cell.col + "," + cell.row);
                        }
                    }
                    Assert.DoesNotContain("0,0", taken);
                    Assert.DoesNotContain("3,3", taken);
                    Assert.DoesNotContain("5,1", taken);
                    Assert.Equal(before, JsonText(origin));
                }
            }
        }

        [Fact]
        public void RandomPut_GivesLongShipsCellsInsideTheirRectangle_AndTheAnchorOfTheirHeading()
        {
            TestEngine.Init();
            using (TestServer server = new TestServer())
            {
                TestSession.Login();
                // Ship 11 (10101, 2x1) and ship 12 (10201, 3x1) are long, so the cells they get
                // depend on the heading chosen.
                BattleFormation origin = BattleFormation.Parse(ShareData.Instance.LocalPlayer, LineupData(6, 6, new ArrayList(),
                    FormationShip(11, 10101, 0, 0, 2), FormationShip(12, 10201, 0, 2, 3)));
                for (int round = 0; round < 30; round++)
                {
                    BattleFormation placed = BattleShipRandomPut.GetInstance().CalculateNewBattleFormation(origin);
                    foreach (ShipFormationItem ship in placed.ShipFormationList)
                    {
                        foreach (CellInChessBoardIndex cell in ship.positionList)
                        {
                            // Whatever heading is chosen, each cell must lie in the rectangle from
                            // rectLeftBottom to rectRightTop that the placing produced.
                            Assert.InRange(cell.col, ship.rectLeftBottom.col, ship.rectRightTop.col);
                            Assert.InRange(cell.row, ship.rectLeftBottom.row, ship.rectRightTop.row);
                        }
                        // The heading that the fleet screen reads back from the cells and the anchor, as after a drag.
                        Assert.Equal((BattleFormation.EnumShipHead)ship.shipHead, ship.GetShipHead());
                    }
                }
            }
        }

        /// <summary>
        /// Serialises through ToHashtable, so only the fields that ToHashtable writes take part in
        /// the comparison.
        /// </summary>
        static string JsonText(BattleFormation formation)
        {
            return Telnenex.SailCraft.Utils.UtilsJson.JsonEncode(formation.ToHashtable());
        }
    }
}
