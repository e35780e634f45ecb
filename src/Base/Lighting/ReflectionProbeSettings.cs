/*
 * Configures every reflection probe in the scene in one pass: sets its culling mask, switches it
 * to realtime mode with refresh on request, applies an intensity chosen from the scene's map plot
 * mission tags when one matches, then renders it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PhoenixPoint.Common.Entities.GameTagsTypes;
using PhoenixPoint.Common.Levels.MapGeneration;
using UnityEngine;
using UnityEngine.Rendering;
using Object = UnityEngine.Object;

namespace Base.Lighting
{
    public class ReflectionProbeSettings : MonoBehaviour
    {
        public List<ProbeBehavior> ProbeBehaviorDefinitions = new List<ProbeBehavior>();
        public LayerMask ProbeLayers;
        
        [Serializable]
        public class ProbeBehavior
        {
            public MissionTagDef FactionTag;
            public float ProbeIntensity = 1.0f;
        }

        public void ProcessReflectionProbes()
        {
            ReflectionProbe[] probes = FindObjectsOfType<ReflectionProbe>();

            MapPlot myPlot = MapPlot.FindInScene();
            List<MissionTagDef> myTags = myPlot?.MapPlotDef.MissionTags;

            // The first definition whose FactionTag is among the plot's tags wins, so list order
            // decides priority; with no plot or no match, probe intensities are left unchanged.
            ProbeBehavior selectedBehavior = myTags != null
                ? ProbeBehaviorDefinitions.FirstOrDefault(a => myTags.Contains(a.FactionTag))
                : null;
            
            probes.ForEach(a => ProcessReflectionProbe(a, selectedBehavior));
        }

        private void ProcessReflectionProbe(ReflectionProbe probe, ProbeBehavior behavior)
        {
            probe.cullingMask = ProbeLayers;
            probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
            // ViaScripting means the probe updates only when RenderProbe is called, which happens
            // at the end of this method.
            probe.refreshMode = ReflectionProbeRefreshMode.ViaScripting;

            if (behavior != null)
            {
                probe.intensity = behavior.ProbeIntensity;
            }

            probe.RenderProbe();
        }
    }
}
