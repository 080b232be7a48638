/*
 * Demo dashboard that wires one of each control type (text input, dropdown, slider with a paired
 * text field, toggle and button) to echo its latest change into a single output text. SetupUI
 * calls the base first, then enables each control and subscribes its handler. ClearUI reverses
 * this with matching RemoveListener calls and clears the validator. Handlers are method groups on
 * this instance, so removal finds the delegates that setup added.
 */
using TelraTia.BBDrift.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace TelraTia.BBDrift.DebugDashboard.Samples
{
public class SampleDashboard : DebugDashboard
{
	//----------------------------------------------------------
	#region Fields
	//----------------------------------------------------------

	//----------------------------------------------------------
	//	UI
	//----------------------------------------------------------

	[Header( "UI" )]
	[SerializeField]
	private InputField m_SampleInput;

	[SerializeField]
	private Dropdown m_SampleDropdown;

	[SerializeField]
	private Slider m_SampleSlider;

	[SerializeField]
	private InputField m_SampleSliderInput;

	[SerializeField]
	private Toggle m_SampleToggle;

	[SerializeField]
	private Button m_SampleButton;

	[Space]
	[SerializeField]
	private Text m_OutputText;

	
	#endregion

	//----------------------------------------------------------
	#region SubDashboard Events
	//----------------------------------------------------------

	protected override void SetupUI() 
	{
		base.SetupUI();

		m_SampleInput.interactable = true;
		m_SampleInput.onValueChanged.AddListener(OnSampleInputValueChanged);
		// Assigns a validator that filters typed characters. ClearUI resets it to null so it does
		// not outlive the setup.
		m_SampleInput.onValidateInput = DebugDashboardUtility.OnNameInputValidateInput;

		// Dropdown
		System.Collections.Generic.List<string>	optionsList = new System.Collections.Generic.List<string>() { "Option 1", "Option 2", "Option 3" };
		// Passes the option list, the option text "Option 1" and the change handler to the shared
		// loader.
		DebugDashboardUtility.LoadDropdown( m_SampleDropdown, optionsList, "Option 1", OnSampleDropdownValueChanged );

		// Slider
		DebugDashboardUtility.LoadSlider( m_SampleSlider, OnSampleSliderValueChanged, m_SampleSliderInput, OnSampleSliderInputValueChanged );

		// Toggle
		m_SampleToggle.interactable = true;
		m_SampleToggle.onValueChanged.AddListener( OnToggleValueChanged );

		// Button
		m_SampleButton.onClick.AddListener( OnButtonClicked );

		
	}

	protected override void ClearUI() 
	{
		// The base teardown runs before this panel unhooks its own controls, in the same order as
		// SetupUI.
		base.ClearUI();

		m_SampleInput.interactable = false;
		// A delegate made from the same method on the same instance compares equal, so this
		// removes the listener added in SetupUI.
		m_SampleInput.onValueChanged.RemoveListener( OnSampleInputValueChanged );
		m_SampleInput.onValidateInput = null;

		// Dropdown
		DebugDashboardUtility.ClearDropdown( m_SampleDropdown, true );

		// Slider
		DebugDashboardUtility.ClearSlider( m_SampleSlider, m_SampleSliderInput );

		// Toggle
		m_SampleToggle.interactable = false;
		m_SampleToggle.onValueChanged.RemoveListener( OnToggleValueChanged );

		// Button
		m_SampleButton.onClick.RemoveListener( OnButtonClicked );

		
	}
	#endregion

	//----------------------------------------------------------
	#region Events
	//----------------------------------------------------------

	private void OnSampleInputValueChanged( string text )
	{
		m_OutputText.text = text;
	}

	private void OnSampleDropdownValueChanged( int index )
	{
		// The index selects from the dropdown's own options, so the output shows the chosen label.
		m_OutputText.text = m_SampleDropdown.options[ index ].text;
	}

	private void OnSampleSliderValueChanged( float value )
	{
		// In .NET custom formatting, "#.##" keeps at most two decimals, so 1.256 becomes "1.26".
		DebugDashboardUtility.OnSliderValueChanged( value, m_SampleSliderInput, "#.##" );

		// The output shows the raw float, unrounded, unlike the paired field.
		m_OutputText.text = value.ToString();
	}

	private void OnSampleSliderInputValueChanged( string text )
	{
		float val = DebugDashboardUtility.OnInputValueChanged( text, m_SampleSlider, m_SampleSliderInput, "#.##" );

		m_OutputText.text = val.ToString();
	}

	private void OnToggleValueChanged( bool value )
	{
		// Concatenating a bool gives "True" or "False", for example "Toggle: True".
		m_OutputText.text = "Toggle: " + value;
	}

	private void OnButtonClicked()
	{
		m_OutputText.text = "Button clicked";
	}
	#endregion
}
}
