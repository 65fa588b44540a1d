/*
 * Empty PropertyAttribute subclass, serving only as a marker on serialized fields.
 */
using UnityEngine;

public class QHierarchyNullableAttribute : PropertyAttribute { }
