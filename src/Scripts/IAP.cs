#define LOG

using System;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;

namespace Utils
{
	/// <summary>
	/// In App Purchase.
	/// </summary>
	public class IAP : IStoreListener
	{
		/// <summary>
		/// product_id сыпучие
		/// </summary>
		public readonly string GOLDS_PACK_ULTRA = "cube.ultrabox";

		public readonly string GOLDS_PACK_BIG2X = "cube.big2xbox";
		public readonly string GOLDS_PACK_BIG = "cube.bigbox";
		public readonly string GOLDS_PACK_MEDIUM = "cube.mediumbox";
		public readonly string GOLDS_PACK_SMALL = "cube.smallbox";

		/// <summary>
		/// product_id сыпучие
		/// </summary>
		public readonly string STARTER_PACK = "starter_pack";

		/// <summary>
		/// product_id of the freedom pack (disable ads)
		/// </summary>
		public readonly string FREEDOM_PACK = "freedom_pack";

		public Action<bool> onInitComplite = null;
		public Action<MMO.Common.IOperationHandler> onOperationComplete = null;

		private static IAP s_instance = null;
		public static IAP Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new IAP();
				}
				return s_instance;
			}
		}

		private IStoreController m_controller;
		private IExtensionProvider m_extensions;

		public bool Inited { get; private set; }

		public bool InTransaction { get; private set; }

		public void Init()
		{
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

			builder.AddProduct(GOLDS_PACK_ULTRA, ProductType.Consumable, new IDs()
			{
				{
					GOLDS_PACK_ULTRA, GooglePlay.Name
				},
				{
					GOLDS_PACK_ULTRA, AppleAppStore.Name
				}
			});

			builder.AddProduct(GOLDS_PACK_BIG, ProductType.Consumable, new IDs()
			{
				{
					GOLDS_PACK_BIG, GooglePlay.Name
				},
				{
					GOLDS_PACK_BIG, AppleAppStore.Name
				}
			});

			builder.AddProduct(GOLDS_PACK_BIG2X, ProductType.Consumable, new IDs()
			{
				{
					GOLDS_PACK_BIG2X, GooglePlay.Name
				},
				{
					GOLDS_PACK_BIG2X, AppleAppStore.Name
				}
			});

			builder.AddProduct(GOLDS_PACK_MEDIUM, ProductType.Consumable, new IDs()
			{
				{
					GOLDS_PACK_MEDIUM, GooglePlay.Name
				},
				{
					GOLDS_PACK_MEDIUM, AppleAppStore.Name
				}
			});

			builder.AddProduct(GOLDS_PACK_SMALL, ProductType.Consumable, new IDs()
			{
				{
					GOLDS_PACK_SMALL, GooglePlay.Name
				},
				{
					GOLDS_PACK_SMALL, AppleAppStore.Name
				}
			});

			builder.AddProduct(STARTER_PACK, ProductType.Consumable, new IDs()
			{
				{
					STARTER_PACK, GooglePlay.Name
				},
				{
					STARTER_PACK, AppleAppStore.Name
				}
			});

			builder.AddProduct(FREEDOM_PACK, ProductType.Consumable, new IDs()
			{
				{
					FREEDOM_PACK, GooglePlay.Name
				},
				{
					FREEDOM_PACK, AppleAppStore.Name
				}
			});

			UnityPurchasing.Initialize(this, builder);
		}

		/// <summary>
		/// Если есть соединение с магазином сервер проверит tid
		/// На сервере должны быть свои tid которые будут сравнивать с этими
		/// </summary>
		/// <param name='productId'>
		/// Product identifier.
		/// </param>
		public void TryBuy(string productId)
		{
			if (IsInitialized())
			{
				Product product = m_controller.products.WithID(productId);

				if (product != null && product.availableToPurchase)
				{
#if LOG
										Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
#endif
					InTransaction = true;
					m_controller.InitiatePurchase(product);
				}
				else
				{
#if LOG
										Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
#endif
				}
			}
			else
			{
#if LOG
								Debug.Log("BuyProductID FAIL. Not initialized.");
#endif
			}
		}

		/// <summary>
		/// Is connected to store
		/// </summary>
		/// <returns>true - if connected</returns>
		public bool IsInitialized()
		{
			return m_controller != null && m_extensions != null;
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			m_controller = controller;
			m_extensions = extensions;
			Inited = true;
			if (onInitComplite != null)
			{
				onInitComplite(true);
			}
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Inited = false;
			if (onInitComplite != null)
			{
				onInitComplite(false);
			}

		}

		public void OnPurchaseFailed(Product i, PurchaseFailureReason p)
		{
		}

		/// <summary>
		/// Получить localized price.
		/// </summary>
		/// <param name='productId'>
		/// Product identifier.
		/// </param>
		public string GetPrice(string productId)
		{
			foreach (var item in m_controller.products.all)
			{
				if (item.definition.id == productId)
				{
					return item.metadata.localizedPriceString;
				}
			}
			return string.Empty;
		}

		public void CompliteAllPurchase()
		{

		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
#if LOG
						Debug.Log("ProcessPurchase - " + e.purchasedProduct.definition.id);
#endif
			var validPurchase = true;

			// Prepare the validator with the secrets we prepared in the Editor
			// obfuscation window.
			var validator = new CrossPlatformValidator(GooglePlayTangle.Data(),
					AppleTangle.Data(), Application.identifier);

			try
			{
				// On Google Play, result has a single product ID.
				// On Apple stores, receipts contain multiple products.
				IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);
				// For informational purposes, we list the receipt(s)
				foreach (IPurchaseReceipt productReceipt in result)
				{
					Debug.Log(productReceipt.productID);
					Debug.Log(productReceipt.purchaseDate);
					Debug.Log(productReceipt.transactionID);
					if (!OnTransactionComplite(e, productReceipt))
					{
						return PurchaseProcessingResult.Pending;
					}
				}
			}
			catch (IAPSecurityException)
			{
#if LOG
								Debug.Log("Invalid receipt, not unlocking content");
#endif
				validPurchase = false;
				PlayerPrefs.SetInt("inapp", 0);
				PlayerPrefs.Save();
			}
			catch (System.Exception ex)
			{
#if LOG
								Debug.LogError(ex.ToString());
#endif
				return PurchaseProcessingResult.Pending;
			}

			if (validPurchase == false)
			{
				return PurchaseProcessingResult.Complete;
			}

#if LOG
						Debug.Log("ProcessPurchase - return Pending");
#endif

			return PurchaseProcessingResult.Pending;
		}

		public static bool IsVipUser()
		{
			return PlayerPrefs.GetInt("impecxcc", 0) == 1 || Reseption.RcClient.Instance.Rc.IsVip;
		}

		private void ParseGooglePlayReceipt(string receipt, out string purchaseData, out string dataSignature)
		{
			var wrapper = (Dictionary<string, object>)Json.Deserialize(receipt);
			if (null == wrapper)
			{
				throw new InvalidReceiptDataException();
			}
			var payload = (string)wrapper["Payload"];
			if (null == payload)
			{
				throw new InvalidReceiptDataException();
			}

			var payloadWrapper = (Dictionary<string, object>)Json.Deserialize(payload);
			if (null == payloadWrapper)
			{
				throw new InvalidReceiptDataException();
			}
			//payloadWrapper carries the sigature for IAB V3 (Google purchase for android for any version <= 3)
			purchaseData = (string)payloadWrapper["json"];
			dataSignature = (string)payloadWrapper["signature"];
		}

		public bool OnTransactionComplite(PurchaseEventArgs e, IPurchaseReceipt receipt)
		{
			int gold = 0;
			if (e.purchasedProduct.definition.id == GOLDS_PACK_SMALL)
			{
				gold = 500;
			}

			if (e.purchasedProduct.definition.id == GOLDS_PACK_MEDIUM)
			{
				gold = 1200;
			}

			if (e.purchasedProduct.definition.id == GOLDS_PACK_BIG)
			{
				gold = 2500;
			}

			if (e.purchasedProduct.definition.id == GOLDS_PACK_BIG2X)
			{
				gold = 6500;
			}

			if (e.purchasedProduct.definition.id == GOLDS_PACK_ULTRA)
			{
				gold = 14000;
			}

			if (e.purchasedProduct.definition.id == STARTER_PACK)
			{
				gold = 777;
			}

			if (e.purchasedProduct.definition.id == FREEDOM_PACK)
			{
				gold = 888;
			}

			string purchaseToken = string.Empty;
			string tid = string.Empty;

			var googlereceip = receipt as GooglePlayReceipt;
			purchaseToken = googlereceip.purchaseToken;
			tid = googlereceip.transactionID;

			if (tid == null)
			{
				tid = "#AAAFC";
			}
			if (MMO.Client.Unity.Reseption.Rc.Instance.ConnectState != MMO.Client.Unity.Reseption.ERcConnectState.Managed)
			{
				return false;
			}
			MMO.Client.Unity.Reseption.Rc.Instance.TryBuyMoney(
								(int)gold, tid, purchaseToken,
				delegate(MMO.Common.IOperationHandler handler, MMO.Common.EOpRet retCode)
				{
					var h = handler as MMO.Client.Unity.Operations.Cl2Sv_BuyGolds.Handler;
					if (h.Response.m_bSuccess)
					{
						m_controller.ConfirmPendingPurchase(e.purchasedProduct);
						PlayerPrefs.SetInt("impecxcc", 1);
						PlayerPrefs.Save();
						if (onOperationComplete != null)
						{
							onOperationComplete(handler);
						}
						var paramDict = new System.Collections.Generic.Dictionary<string, object>();
						try
						{
							paramDict.Add("userName", Reseption.RcClient.Instance.Rc.UserName);
							paramDict.Add("xp", Reseption.RcClient.Instance.Rc.Xp);
							paramDict.Add("createTime", Reseption.RcClient.Instance.Rc.AccountCreateSecondsTime);
						}
						catch { }


						Fabric.Answers.Answers.LogPurchase(
										Convert.ToDecimal(e.purchasedProduct.metadata.localizedPrice),
										e.purchasedProduct.metadata.isoCurrencyCode,
										true,
							// success purchase
										e.purchasedProduct.definition.storeSpecificId,
										null,
										e.purchasedProduct.definition.storeSpecificId,
										paramDict
									);

						string purchaseData;
						string signature;
						ParseGooglePlayReceipt(e.purchasedProduct.receipt, out purchaseData, out signature);
						UnityEngine.Analytics.Analytics.Transaction(
										e.purchasedProduct.definition.storeSpecificId,
										e.purchasedProduct.metadata.localizedPrice,
										e.purchasedProduct.metadata.isoCurrencyCode,
										purchaseData,
										signature);
					}
				});
			return true;
		}
	}

}
