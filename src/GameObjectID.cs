/*
 * Gives each object a persistent string ID. A new GUID is made only when the serialized id is
 * empty, both at construction and again in Awake, including in edit mode.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class GameObjectID : MonoBehaviour {

    #region Fields

    [SerializeField]
    private string id;

    #endregion

    #region Constructors

    public GameObjectID() {
        CreateID();
    }

    #endregion

    #region Properties

    public string ID {
        get { return id; }
    }

    #endregion

    #region Methods

    void Awake() {
        CreateID();
    }

    private void CreateID() {
        if (String.IsNullOrEmpty(id))
            id = Guid.NewGuid().ToString();
    }

    #endregion

}
