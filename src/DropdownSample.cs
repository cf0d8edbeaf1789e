using UnityEngine;
using TMPro;

/// <summary> A simple example of how easy it is to create and delegate your dropdown with just one method call </summary>
public class DropdownSample : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text = default;
    [SerializeField] private TMP_Dropdown dropdownWithoutPlaceholder = default;
    [SerializeField] private TMP_Dropdown dropdownWithPlaceholder = default;

    /// <summary>
    /// Only the placeholder dropdown's value is tested; a value below zero shows the error text
    /// instead.
    /// </summary>
    public void OnButtonClick() => text.text = dropdownWithPlaceholder.value > -1 ? "Selected values:\n" + dropdownWithoutPlaceholder.value + " - " + dropdownWithPlaceholder.value : "Error: Please make a selection";
}
