/*
 * Checks three models behind the plug-in's dialogs without showing any window: the select-all
 * state of SelectModel, when TargetGroupModel lets the user continue, and which ini file
 * McNextIniFile looks for per product. The ini test expects the file to be missing, so the
 * FileNotFoundException carries the path that was searched.
 */
using System.IO;
using System.Linq;
using Dratezo.McNext.RevitPlugin.Controls;
using Dratezo.McNext.RevitPlugin.Utilities;
using Dratezo.Shared;
using Xunit;

namespace McNext.Tests
{
    public class ControlModelTests
    {
        [Fact]
        public void All_selected_is_undecided_while_items_differ_and_sets_every_item()
        {
            // AllSelected is false for an empty list and null while checked and unchecked items
            // are mixed.
            var model = new SelectModel();
            Assert.False(model.AllSelected);

            model.Items.Add(new SelectModel.Item { Checked = true });
            model.Items.Add(new SelectModel.Item());
            Assert.Null(model.AllSelected);

            // Setting true checks every item. Setting null afterwards changes nothing, so the
            // getter still reports true.
            model.AllSelected = true;
            model.AllSelected = null;

            Assert.True(model.AllSelected);
            Assert.All(model.Items, item => Assert.True(item.Checked));
        }

        /// <summary>
        /// A new group needs a name that is neither blank nor in GroupNames: "Walls" is taken, " "
        /// is blank and "Roof" passes. UseExistingGroup ignores the name.
        /// </summary>
        [Theory]
        [InlineData(TargetGroupMethod.CreateNewGroup, "Walls", false)]
        [InlineData(TargetGroupMethod.CreateNewGroup, "Roof", true)]
        [InlineData(TargetGroupMethod.CreateNewGroup, " ", false)]
        [InlineData(TargetGroupMethod.UseExistingGroup, "Walls", true)]
        public void A_new_target_group_needs_a_name_no_group_has(TargetGroupMethod method, string newGroupName, bool canContinue)
        {
            var model = new TargetGroupModel
            {
                GroupNames = new[] { "Walls" }.ToList().AsReadOnly(),
                TargetGroupMethod = method,
                NewGroupName = newGroupName,
            };

            Assert.Equal(canContinue, model.CanContinue);
        }

        /// <summary>
        /// EndsWith fixes only the tail of the path under the product's folder. McStart2013 gives
        /// no file name at all.
        /// </summary>
        [Theory]
        [InlineData(DratezoProduct.McNext2013, @"DRATEZO Software\MC Next 2026\R1\MC.ini")]
        [InlineData(DratezoProduct.BrimetoPointCreator, @"Brimeto\Brimeto Point Creator 2014\R8\PC.ini")]
        [InlineData(DratezoProduct.McStart2013, null)]
        public void Each_product_looks_for_its_own_ini_file(DratezoProduct product, string iniFile)
        {
            var e = Assert.Throws<FileNotFoundException>(() => new McNextIniFile(product));

            if (iniFile == null)
                Assert.Null(e.FileName);
            else
                Assert.EndsWith(iniFile, e.FileName);
        }
    }
}
