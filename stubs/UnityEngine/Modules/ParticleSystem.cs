// Stand-in for UnityEngine.ParticleSystem: start size and emission rate held (nothing is emitted).
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constant;

            public MinMaxCurve(float constant) { this.constant = constant; }
        }

        // A view on its particle system, as in Unity: setting rate on a copy changes the system.
        public struct EmissionModule
        {
            readonly ParticleSystem m_ParticleSystem;

            internal EmissionModule(ParticleSystem particleSystem) { m_ParticleSystem = particleSystem; }

            public MinMaxCurve rate { get { return m_ParticleSystem.m_rate; } set { m_ParticleSystem.m_rate = value; } }
        }

        MinMaxCurve m_rate = new MinMaxCurve(10f);

        public float startSize { get; set; } = 1f;
        public EmissionModule emission { get { return new EmissionModule(this); } }
    }
}
