// Stand-in for Unity's NavMeshAgent: SetDestination moves the object straight there at its speed each frame.
namespace UnityEngine
{
	public sealed class NavMeshAgent : Behaviour, IEngineTick
	{
		Vector3 m_destination;
		bool m_hasPath;

		public float speed { get; set; } = 3.5f;
		public float stoppingDistance { get; set; }
		public bool isOnOffMeshLink { get { return false; } }
		public Vector3 velocity { get; set; }

		public Vector3 destination
		{
			get { return m_destination; }
			set { SetDestination(value); }
		}

		public bool SetDestination(Vector3 target)
		{
			m_destination = target;
			m_hasPath = true;
			// Always true here, unlike Unity, which returns false when the destination cannot be
			// requested.
			return true;
		}

		public void Stop()
		{
			m_hasPath = false;
			velocity = Vector3.zero;
		}

		void IEngineTick.Tick(float deltaTime)
		{
			if (!m_hasPath)
				return;
			Vector3 pos = transform.position;
			Vector3 to = m_destination - pos;
			if (to.magnitude <= stoppingDistance + 1e-4f)
			{
				m_hasPath = false;
				velocity = Vector3.zero;
				return;
			}
			Vector3 next = Vector3.MoveTowards(pos, m_destination, speed * deltaTime);
			velocity = (next - pos) / deltaTime;
			if (new Vector3(to.x, 0f, to.z).sqrMagnitude > 1e-6f)
				transform.rotation = Quaternion.LookRotation(new Vector3(to.x, 0f, to.z));
			transform.position = next;
		}
	}
}
