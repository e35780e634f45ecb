/*
 * Checks Wallet and ResourcePack. A cost is taken all at once or not at all and raises a single
 * change event. Some resource types always read zero in a wallet, and stock is never driven below
 * zero. Packs can merge units of one type and be scaled. Each test builds its own Wallet, so no
 * stock is shared between tests.
 */
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Core;
using Xunit;

namespace Tests.Common
{
    public class WalletTests
    {
        [Fact]
        public void ACostIsPaidOnlyWhenEveryResourceIsCoveredAndIsReportedAsOneNegativeDiff()
        {
            var wallet = new Wallet();
            wallet.Give(new ResourcePack(new ResourceUnit(ResourceType.Supplies, 100), new ResourceUnit(ResourceType.Materials, 20)), OperationReason.None);
            var diffs = new List<(ResourceType, float)[]>();
            // Each diff is copied into (type, value) tuples when the event fires, so the later
            // asserts compare plain arrays.
            wallet.ResourcesChanged += (w, diff, reason) => diffs.Add(diff.Select(u => (u.Type, u.Value)).ToArray());

            // Supplies 60 fits within 100, but Materials 30 exceeds the 20 held. One short
            // resource is enough to refuse the whole pack.
            var tooDear = new ResourcePack(new ResourceUnit(ResourceType.Supplies, 60), new ResourceUnit(ResourceType.Materials, 30));
            Assert.False(wallet.HasResources(tooDear));
            Assert.False(wallet.Take(new ResourceUnit(ResourceType.Materials, 30), OperationReason.Purchase));
            // No part of a cost it cannot cover is taken.
            Assert.False(wallet.Take(tooDear, OperationReason.Purchase));
            Assert.Equal(100f, wallet[ResourceType.Supplies].Value);
            Assert.Equal(20f, wallet[ResourceType.Materials].Value);
            // Refused takes raise no ResourcesChanged event.
            Assert.Empty(diffs);

            var cost = new ResourcePack(new ResourceUnit(ResourceType.Supplies, 60), new ResourceUnit(ResourceType.Materials, 20));
            Assert.True(wallet.HasResources(cost));
            // Here the cost exactly matches the Materials held, so Materials reach 0 (20 - 20) and
            // Supplies reach 40 (100 - 60).
            wallet.Take(cost, OperationReason.Purchase);

            Assert.Equal(40f, wallet[ResourceType.Supplies].Value);
            Assert.Equal(0f, wallet[ResourceType.Materials].Value);
            var single = Assert.Single(diffs);
            // The one diff lists both units as negative values, in the pack's order.
            Assert.Equal(new[] { (ResourceType.Supplies, -60f), (ResourceType.Materials, -20f) }, single);
        }

        [Fact]
        public void ResearchAndProductionAreNeverStoredAndADiffCannotDriveStockBelowZero()
        {
            var wallet = new Wallet();
            wallet.Give(new ResourceUnit(ResourceType.Research, 50), OperationReason.None);
            // Tech is the only type here that the wallet stores: 3 is held before the pack below
            // applies -5.
            wallet.Give(new ResourceUnit(ResourceType.Tech, 3), OperationReason.None);

            // Tech at 3 - 5 = -2 would go negative, so it stops at 0. The 10 Production and the
            // earlier 50 Research are not kept.
            wallet.Apply(new ResourcePack(new ResourceUnit(ResourceType.Tech, -5), new ResourceUnit(ResourceType.Production, 10)), OperationReason.None);

            Assert.Equal(0f, wallet[ResourceType.Research].Value);
            Assert.Equal(0f, wallet[ResourceType.Production].Value);
            Assert.Equal(0f, wallet[ResourceType.Tech].Value);
        }

        [Fact]
        public void AUniquePackMergesUnitsOfOneTypeAndScalingKeepsEachType()
        {
            var units = new[]
            {
                new ResourceUnit(ResourceType.Supplies, 10),
                new ResourceUnit(ResourceType.Tech, 4),
                new ResourceUnit(ResourceType.Supplies, 5),
            };

            // Without unique, units of the same type stay separate, so the pack counts 3.
            Assert.Equal(3, new ResourcePack(units).Count);
            // With unique, the two Supplies units merge into 15 and Tech stays at 4. Scaling by 2
            // then gives 30 and 8.
            var pack = new ResourcePack(units, unique: true) * 2f;

            Assert.Equal(2, pack.Count);
            Assert.Equal(30f, pack.ByResourceType(ResourceType.Supplies).Value);
            Assert.Equal(8f, pack.ByResourceType(ResourceType.Tech).Value);
            // Asking for a type the pack lacks returns a unit whose Type is None rather than
            // throwing.
            Assert.Equal(ResourceType.None, pack.ByResourceType(ResourceType.Mutagen).Type);
        }
    }
}
