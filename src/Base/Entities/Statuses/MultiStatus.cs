/*
 * A status that applies a set of child statuses built from its def, and unapplies them together
 * with itself.
 */
using System.Linq;
using Base.Defs;
using Base.Serialization.General;

namespace Base.Entities.Statuses
{
    [SerializeType(InheritCustomCreateFrom = typeof(Status))]
    public class MultiStatus : Status
    {
        [SerializeMember]
        public System.Collections.Generic.List<Status> Statuses;

        public MultiStatusDef MultiStatusDef => this.Def<MultiStatusDef>();

        public override void OnApply(StatusComponent statusComponent)
        {
            // Read before base.OnApply so that the children are created only when this status was
            // not already applied; otherwise the existing children are applied again.
            bool applied = Applied;

            base.OnApply(statusComponent);

            if (!applied)
            {
                this.Statuses = this.MultiStatusDef.Statuses.Select(statusDef =>
                {
                    Status childStatus = statusComponent.Repo.Instantiate<Status>(statusDef);
                    // Children share this status's Source, or this status itself when it has none.
                    childStatus.Source = Source ?? this;
                    return childStatus;
                }).ToList();
            }

            foreach (var status in Statuses)
            {
                statusComponent.ApplyStatus(status);
            }
        }

        public override void OnUnapply()
        {
            foreach (var status in Statuses)
            {
                StatusComponent.UnapplyStatus(status);
            }

            Statuses.Clear();

            base.OnUnapply();
        }
    }
}
