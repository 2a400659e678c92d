/*
 * Each enable moves this object last among siblings, so UI draws it on top.
 */
using UnityEngine;

public class BringToFront : MonoBehaviour
{

	void OnEnable()
	{
		transform.SetAsLastSibling();
	}

}
