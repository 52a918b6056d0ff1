/*
 * Three checks share this file: a full sync against a local test server through the desktop
 * kernel, HTML stripping, and chart image rendering. The sync test seeds the kernel's store and
 * then syncs twice. The first sync runs while a disable token is held, the second after that token
 * is returned, and the assertions compare the store and the completion event before and after. The
 * other two tests build their services directly and need no kernel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ninject;
using SkiaSharp;
using ElneTia.Client.Desktop.ViewModels;
using ElneTia.Client.Domain;
using ElneTia.Client.Interfaces;
using ElneTia.Client.Interfaces.Events;
using ElneTia.Client.Services;
using ElneTia.Interfaces;
using ElneTia.Interfaces.Repository;
using ElneTia.Interfaces.Repository.EventHandler;
using ElneTia.Shared.Services.Services;
using Xunit;
using static ElneTia.Tests.DeviceLayerTests;
using CourseData = ElneTia.Shared.Services.Domain.CourseData;

namespace ElneTia.Tests
{
    [Collection("Desktop")]
    public class SyncTests
    {
        /// <summary>
        /// The desktop kernel against the stand-in server.
        /// </summary>
        [Fact]
        public async Task SyncTakesTheServersListWhileEnabledAndTellsTheSyncScreenWhenItEnds()
        {
            using (var server = DesktopStartTests.Server())
            using (var kernel = DesktopStartTests.Kernel("--apiBaseUrl=" + server.Start()))
            {
                // Fakes fix the current member and report the network as connected, so the sync
                // runs as a signed-in rider.
                kernel.Rebind<IMemberService>().ToConstant(Fake.Of<IMemberService>(("CurrentMember", new Member {Id = 100, Username = "rider"})));
                kernel.Rebind<INetworkConnectivityService>().ToConstant(Fake.Of<INetworkConnectivityService>(("IsConnected", true)));
                kernel.Get<IHttpClient>().SetCredentials("rider", "ride-on-1");
                var store = kernel.Get<IUnitOfWork>();
                // Two local categories: the server's list renames 12 and lacks 99, so the
                // assertions below expect one changed and one removed.
                store.Save(new PlanCategory {Id = 12, Name = "Old", Updated = new DateTime(2020, 1, 1)});
                store.Save(new PlanCategory {Id = 99, Name = "Gone", Updated = new DateTime(2020, 1, 1)});
                store.Commit();
                var sync = kernel.Get<ISynchronizationService>();
                var screen = kernel.Get<SyncViewModel>();

                // While this token is held, Sync leaves the store untouched and never marks the
                // sync screen complete.
                var token = sync.CancelAndDisableSync("riding", false);
                await sync.Sync();
                Assert.False(screen.IsComplete);
                Assert.Equal(new[] {"Old", "Gone"}, store.Query<PlanCategory>().Select(c => c.Name));

                // The completion event tells the new category from the changed and the removed one.
                SyncInfo<PlanCategory> categories = null;
                // The subscription is made before the token is returned so that the event from the
                // next sync is caught.
                kernel.Get<IMessageBus>().OfType<SynchronizationCompletedEvent<PlanCategory>>().Subscribe(e => categories = e.Item);
                sync.ReturnDisableSyncToken(token);
                await sync.Sync();
                await DesktopStartTests.WaitFor(() => screen.IsComplete);
                // After the sync the store holds 12 as "Base" and the new 30; 99 is gone.
                Assert.Equal(new[] {(12, "Base"), (30, "Sample Base")}, store.Query<PlanCategory>().ToArray().Select(c => (c.Id, c.Name)).OrderBy(c => c.Id));
                // Assert.Single fails unless each of the added, changed and removed groups holds
                // exactly one category.
                Assert.Equal(new[] {30, 12, 99}, new[] {categories.Added, categories.Changed, categories.Removed}.Select(g => Assert.Single(g).Id));
                Assert.Equal(SynchronizingState.None, sync.State);
            }
        }

        [Fact]
        public void StripHtmlKeepsParagraphsAndLineBreaksAsNewLines()
        {
            var text = new HtmlStripperService();

            Assert.Equal("One\n\nTwo & three", text.StripHtml("<p class=\"x\">One</p><p>Two &amp; <b>three</b></p>"));
            Assert.Equal("a\nb c", text.StripHtml("a<br/>b <i>c</i>"));
            // Whitespace-only input yields null, not an empty string.
            Assert.Null(text.StripHtml("  "));
        }

        [Fact]
        public void ChartPngIsDrawnAtItsScaleWithTheCourseInPercentOfFtp()
        {
            // With a scale of 2 the bitmap is 80 by 60 pixels, as GetDimensions confirms below.
            var size = new ImageSize(40, 30, 2);
            var course = new ICourseData[] {new CourseData {Seconds = 0, FtpPercent = 100}, new CourseData {Seconds = 60, FtpPercent = 100}};

            var png = new ChartImageService().GeneratePngs(60, new[] {size}, course)[size];

            // The faked store returns the PNG bytes for any path, so null is passed as the path.
            Assert.Equal(Tuple.Create(80, 60), new ImageSizeService(Fake.Of<IFileStore>(("ReadArray", png))).GetDimensions(null));
            // The axis tops out at twice the FTP, so a course at 100 % fills the lower half.
            using (var bitmap = SKBitmap.Decode(png))
            {
                // In the 60-pixel-high bitmap, y 45 lies in the lower half and y 15 in the upper.
                Assert.Equal(new SKColor(39, 169, 224), bitmap.GetPixel(40, 45));
                Assert.NotEqual(new SKColor(39, 169, 224), bitmap.GetPixel(40, 15));
            }
            Assert.Contains("<svg", System.Text.Encoding.UTF8.GetString(new ChartImageService().GenerateSvgs(60, new[] {size}, course)[size]));
            // Three bytes are not a readable image, so GetDimensions throws.
            Assert.Throws<ArgumentException>(() => new ImageSizeService(Fake.Of<IFileStore>(("ReadArray", new byte[] {1, 2, 3}))).GetDimensions(null));
        }
    }
}
