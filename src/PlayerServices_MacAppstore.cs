/*
 * Adds no overrides, so this market keeps the base behaviour.
 */
using UnityEngine;

public class PlayerServices_MacAppstore : PlayerServices {
	
}
