using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// These are concrete non-generic subclasses because Unity's serializer and Inspector cannot show
/// generic UnityEvent&lt;T&gt; fields. Each one must stay Serializable to appear in the Inspector.
/// </summary>
[Serializable]
public class UnityIntEvent : UnityEvent<int> {}

[Serializable]
public class UnityFloatEvent : UnityEvent<float> {}

[Serializable]
public class UnityDoubleEvent : UnityEvent<double> {}

[Serializable]
public class UnityVector2Event : UnityEvent<Vector2> {}

[Serializable]
public class UnityVector3Event : UnityEvent<Vector3> {}

[Serializable]
public class UnityVector4Event : UnityEvent<Vector4> {}

[Serializable]
public class UnityGameObjectEvent : UnityEvent<GameObject> {}

[Serializable]
public class UnityMonoBehaviourEvent : UnityEvent<MonoBehaviour> {}

[Serializable]
public class UnityListBoolEvent : UnityEvent<List<bool>> {}

[Serializable]
public class UnityListIntEvent : UnityEvent<List<int>> {}

[Serializable]
public class UnityListFloatEvent : UnityEvent<List<float>> {}
[Serializable]
public class UnityListDoubleEvent : UnityEvent<List<double>> {}

[Serializable]
public class UnityListVector2Event : UnityEvent<List<Vector2>> {}

[Serializable]
public class UnityListVector3Event : UnityEvent<List<Vector3>> {}

[Serializable]
public class UnityListVector4Event : UnityEvent<List<Vector4>> {}

[Serializable]
public class UnityListGameObjectEvent : UnityEvent<List<GameObject>> {}

[Serializable]
public class UnityListMonoBehaviourEvent : UnityEvent<List<MonoBehaviour>> {}
