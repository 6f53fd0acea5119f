using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// A monobehaviour useful to unhide some objects designed for development only
/// and to print the production log.
/// </summary>
public class PEXDevBehaviourEntry : MonoBehaviour
{
	public GameObject[] devObjects;
	public Animator exceptionAnima;
	public TextMeshProUGUI exceptionPrinter = null;
	public TextMeshProUGUI productionLogPrinter = null;

	/// <summary>
	/// Dev switch to view the log console in editor
	/// </summary>
	[SerializeField]
	public bool devModeOn = false;

	[SerializeField]
	public int logLayers = 0;

	StringBuilder productionLog = null;

	void OnValidate()
	{
		// Runs when inspector values change, so the integer is cast straight to the layer flags
		// without checking the range.
		PEXDebug.ActiveLogLayers = (PEXDebug.LayerTag)logLayers;
	}

	/// <summary>
	/// The log grows without bound, and the whole text is copied to the printer on every line.
	/// </summary>
	void handleProductionLog(string pLog)
	{
		if (productionLog == null)
		{
			productionLog = new StringBuilder();
		}
		productionLog.AppendLine(pLog);
		if (productionLogPrinter != null)
			productionLogPrinter.text = productionLog.ToString();
	}

	void Start()
	{
		PEXDebug.productionLogReceived += handleProductionLog;
	}

	/// <summary>
	/// Updates the state of the dev objects.
	/// </summary>
	public void UpdateDevObjectState()
	{
		foreach (GameObject currentDevObject in this.devObjects)
		{
			// Throws if any entry in the array is null.
			currentDevObject.SetActive(this.devModeOn);
		}
	}
}
