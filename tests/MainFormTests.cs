/*
 * Checks that the target catalog loads and that a command-line argument preselects a target and
 * its connection. The assembly-wide attribute runs every test class one at a time. They share
 * Settings.Instance, and the stubs bind fixed addresses and ports.
 */
using System.Linq;
using NgProg;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NgProg.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void CatalogLoadsEntriesWithAliasesAddressesAndImages()
        {
            var targets = Settings.Instance.Targets;
            targets.Load();

            // Six targets in all, summed over every catalog group.
            Assert.Equal(6, targets.Values.Sum(t => t.Count));
            Assert.Equal(2, targets.FindTarget(TargetDefs.NGM13).TargetType);
            var evo = targets.FindTarget("NGMEVO");
            Assert.Equal(TargetDefs.NGMEVO, evo.TypeName);
            Assert.True(evo.UploadWithEth);
            Assert.Equal(NgUpdaterDefs.UFLASH_NGMEVO, evo.UploadEthAddress);
            // NG35 uploads to FrameWcs.ADDR_FLASH instead of an updater address.
            Assert.Equal(FrameWcs.ADDR_FLASH, targets.FindTarget(TargetDefs.NG35).UploadEthAddress);
            Assert.NotNull(evo.Image);
        }

        [Fact]
        public void CommandLineArgumentPreselectsTarget()
        {
            using (var form = new MainForm(new[] { "PEC70" }))
            {
                Assert.Equal(TargetDefs.PEC70, Settings.Instance.Target.TypeName);
                // PEC70 does not upload over Ethernet, so COM is preselected.
                Assert.Equal(CommDefs.COM, form.cmbConnection.SelectedItem);
            }
            using (var form = new MainForm(new[] { "NGM-EVO" }))
                Assert.Equal(CommDefs.ETH, form.cmbConnection.SelectedItem);
            using (var form = new MainForm(new[] { "UNKNOWN" }))
                Assert.Same(form.lstTargets.Items[0].Tag, Settings.Instance.Target);
        }
    }
}
