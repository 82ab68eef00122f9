/*
 * Placeholder cursor component with no behaviour of its own.
 */
using UnityEngine;

public class GameCursor : MonoBehaviour {}
