/*
 * Serializable exchange rate: giving OfferQuantity of one resource gets RecieveQuantity of
 * another.
 */
using PhoenixPoint.Common.Core;

namespace PhoenixPoint.Geoscape.Entities.Sites
{
    [System.Serializable]
    public class TradingRatio
    {
        public ResourceType OfferResource;
        public ResourceType RecieveResource;
        public int OfferQuantity;
        public int RecieveQuantity;

        public override string ToString()
        {
            // For example, 10 production traded for 5 research prints as "10xProduction ->
            // 5xResearch".
            return $"{OfferQuantity}x{OfferResource} -> {RecieveQuantity}x{RecieveResource}";
        }
    }
}
