/*
 * When a collider on layer 10 enters this trigger with the Repair action, its Entity gets
 * canCheckRepair set, so Entity.Update shows the repair message. Leaving clears the flag and hides
 * the interaction prompt.
 */
using UnityEngine;
using DG.Tweening;

public class ActionTrigger : MonoBehaviour
{
	public enum ActionType
	{
		Repair
    }

    public ActionType actionType;

    public void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == 10)
        {
            switch (actionType)
            {
                case ActionType.Repair:
                    // Any layer-10 collider must carry an Entity here, or GetComponent returns
                    // null and the assignment throws.
                    other.GetComponent<Entity>().canCheckRepair = true;
                    break;
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (other.gameObject.layer == 10)
        {
            MainManager.Instance.HideInteract();
            switch (actionType)
            {
                case ActionType.Repair:
                    MainManager.Instance.HideInteract();
                    other.GetComponent<Entity>().canCheckRepair = false;
                    break;
            }
        }
    }
}
