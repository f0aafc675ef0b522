/*
 * Four provisioning display states, numbered implicitly from zero in declared order.
 */
using UnityEngine;

public enum ProvisioningStatus
{
	PROVISION_HIDE,
	PROVISION_SHOWUP,
	PROVISION_OVER,
	PROVISION_NPC
};
