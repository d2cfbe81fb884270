/*
 * Backs the world settings window in single-player: it renames or deletes the world selected in
 * the scroll list by running SQL on the local database, then refreshes that list. World
 * identifiers and names are wrapped with QuoteSql before they go into a statement. The Pan methods
 * move the window up or back after a 0.5-second delay.
 */
using UnityEngine;
using System.Collections;

public class SettingsWindowBehavior : MonoBehaviour
{
  UIInput nameInput;
  UIButton saveButton;

  NetworkGUIBehavior networkGUIScript;
  ScrollListBehavior scrollListScript;


  void Awake()
  {
    nameInput = transform.Find("Name Input").GetComponent<UIInput>();
    saveButton = transform.Find("Save Button").GetComponent<UIButton>();

    networkGUIScript = GameObject.Find("Network").GetComponent<NetworkGUIBehavior>();
    scrollListScript = networkGUIScript.gameList.GetComponent<ScrollListBehavior>();
  }


  public void NameInputChanged()
  {
    // Saving is possible only with a non-empty name.
    saveButton.isEnabled = nameInput.value != string.Empty;
  }


  public void PanUp()
  {
    StartCoroutine(PanUpDelayed());
  }


  public void PanDown()
  {
    StartCoroutine(PanDownDelayed());
  }


  IEnumerator PanUpDelayed()
  {
    yield return new WaitForSeconds(0.5F);
    transform.localPosition = new Vector3(0, 150, 0);
  }


  IEnumerator PanDownDelayed()
  {
    yield return new WaitForSeconds(0.5F);
    ResetPosition();
  }


  public void ResetPosition()
  {
    transform.localPosition = new Vector3(0, 0, 0);
  }


  public void UpdateNameInput()
  {
    nameInput.value = scrollListScript.selectedTitle;
  }


  public void Delete()
  {
    networkGUIScript.HideSettingsWindow();
    networkGUIScript.ShowDeleteWindow();
  }


  public void ConfirmDelete()
  {
    // delete world metadata
    string worldId = scrollListScript.selectedIdentifier;
    string commandText = "DELETE FROM world WHERE id = " + QuoteSql(worldId);
    DatabaseHelper.ExecuteNonQuery(commandText);

    // delete world contents
    commandText = "DELETE FROM world_updates WHERE world_id = " + QuoteSql(worldId);
    DatabaseHelper.ExecuteNonQuery(commandText);

    scrollListScript.UpdateList();
    scrollListScript.UpdateSelected(-1);
    networkGUIScript.HideDeleteWindow();
  }


  public void Save()
  {
    // save world details
    string worldName = nameInput.value;
    string worldId = scrollListScript.selectedIdentifier;
    string commandText = "UPDATE world SET title = " + QuoteSql(worldName) + " WHERE id = " + QuoteSql(worldId);
    DatabaseHelper.ExecuteNonQuery(commandText);

    scrollListScript.UpdateList();
    networkGUIScript.HideSettingsWindow();
  }


  static string QuoteSql(string value)
  {
    // Wraps the value in single quotes and doubles any inner quote, so it's becomes 'it''s'. Null
    // becomes ''.
    return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
  }
}
